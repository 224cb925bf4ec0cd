/*
 * Converts several model message types into Azure Service Bus messages. Each overload serializes
 * the object to JSON as the body, puts its runtime type name in ContentType, copies the caller's
 * correlation ID, and lifts a few fields into application properties. Those properties sit outside
 * the body, so receivers or subscription filters can route on them without parsing JSON. The
 * methods share no state, can be called in any order, and each builds and returns a new message.
 */
using Azure.Messaging.ServiceBus;
using RalraTia.Model;
using Newtonsoft.Json;

namespace RalraTia.Core.Azure
{
    public static class ServiceBusMessageExtensions
    {
        public static ServiceBusMessage ToSBMessage(this FileChangedMessage message, string correlationID)
        {
            // The whole object is serialized with Newtonsoft, so fields that are also copied into
            // properties below travel in the body as well.
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            // GetType() reports the runtime class, so a derived instance would carry its own class
            // name rather than the parameter's type name.
            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;
            // Property keys are plain strings whose spelling and casing vary between overloads
            // ("scenario" here, "ProcessName" elsewhere), so receivers must use exactly the key
            // written in each method.
            returnMessage.ApplicationProperties.Add("scenario", message.ScenarioID);
            returnMessage.ApplicationProperties.Add("subject", message.Subject);

            return returnMessage;
        }
        public static ServiceBusMessage ToSBMessage(this OptimizerRequest message, string correlationID)
        {
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;
            returnMessage.ApplicationProperties.Add("scenario", message.ScenarioID);
            // Null or empty values are skipped, so the property is absent rather than empty and a
            // filter testing for it will not match.
            if (!string.IsNullOrEmpty(message.ProcessName)) { returnMessage.ApplicationProperties.Add("ProcessName", message.ProcessName); }
            if (!string.IsNullOrEmpty(message.TargetHost)) { returnMessage.ApplicationProperties.Add("TargetHost", message.TargetHost); }

            return returnMessage;
        }
        public static ServiceBusMessage ToSBMessage(this StatusUpdateMessage message, string correlationID)
        {
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;
            returnMessage.ApplicationProperties.Add("scenario", message.ScenarioID);
            // The value is stored as text from ToString(), so filters compare strings rather than
            // the original typed value.
            returnMessage.ApplicationProperties.Add("statussource", message.StatusSource.ToString());

            return returnMessage;
        }
        public static ServiceBusMessage ToSBMessage(this WorkerRequestScenario message, string correlationID)
        {
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;

            // Routed and Action are stored as their ToString() text. Host is added only when it is
            // non-empty.
            returnMessage.ApplicationProperties.Add("routed", message.Routed.ToString());
            if (!string.IsNullOrEmpty(message.Host))
            { returnMessage.ApplicationProperties.Add("host", message.Host);            }
            returnMessage.ApplicationProperties.Add("action", message.Action.ToString());

            return returnMessage;
        }
        public static ServiceBusMessage ToSBMessage(this WorkerRequestDistributionPrep message, string correlationID)
        {
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;

            returnMessage.ApplicationProperties.Add("routed", message.Routed.ToString());
            if (!string.IsNullOrEmpty(message.Host))
            { returnMessage.ApplicationProperties.Add("host", message.Host); }
            returnMessage.ApplicationProperties.Add("action", message.Action.ToString());

            return returnMessage;
        }
        public static ServiceBusMessage ToSBMessage(this OptStatusDetail message, string correlationID)
        {
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;

            // When Host is missing, the sending machine's name is used instead, so the "host"
            // property is present on every message from this overload.
            if (string.IsNullOrEmpty(message.Host))
            { returnMessage.ApplicationProperties.Add("host", System.Environment.MachineName); }
            else
            { returnMessage.ApplicationProperties.Add("host", message.Host); }

            returnMessage.ApplicationProperties.Add("statussource", message.StatusSource.ToString());

            return returnMessage;
        }
        public static ServiceBusMessage ToSBMessage(this OptStatusDetailGroup message, string correlationID)
        {
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;

            // Uses the same host fallback as the OptStatusDetail overload: an empty Host becomes
            // the local machine name.
            if (string.IsNullOrEmpty(message.Host))
            { returnMessage.ApplicationProperties.Add("host", System.Environment.MachineName); }
            else
            { returnMessage.ApplicationProperties.Add("host", message.Host); }

            returnMessage.ApplicationProperties.Add("statussource", message.StatusSource.ToString());

            return returnMessage;
        }
        public static ServiceBusMessage ToSBMessage(this CommandRequest message, string correlationID)
        {
            var returnMessage = new ServiceBusMessage(JsonConvert.SerializeObject(message));

            returnMessage.ContentType = message.GetType().Name;
            returnMessage.CorrelationId = correlationID;

            if (string.IsNullOrEmpty(message.Host))
            { returnMessage.ApplicationProperties.Add("host", System.Environment.MachineName); }
            else
            { returnMessage.ApplicationProperties.Add("host", message.Host); }

            // Unlike the OptimizerRequest overload, TargetHost and ProcessName are added without
            // checking them, so empty or null values are still written as properties.
            returnMessage.ApplicationProperties.Add("TargetHost", message.TargetHost);
            returnMessage.ApplicationProperties.Add("ProcessName", message.ProcessName);

            return returnMessage;
        }
    }
}
