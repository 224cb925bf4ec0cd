/*
 * Sends and receives the messages that travel between client and workers over one Service Bus
 * topic, through a ServiceBusManager made for that topic. Worker requests go to the Request topic,
 * every other message to the messenger's own topic; each is built by ToSBMessage with the user ID
 * of the message as correlation ID. A received message is read from its JSON body and handed to
 * the Moderator method for its ContentType (the type name ToSBMessage writes); a content type with
 * no method of its own goes to OnServiceBusMessage as the received message itself.
 */
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RalraTia.Model;
using RalraTia.Model.Enums;

namespace RalraTia.Core.Azure
{
    public class ServiceBusMessenger
    {
        /// <summary>
        /// The messenger the client listens with and sends worker requests through.
        /// </summary>
        public static ServiceBusMessenger Current { get; set; }

        ServiceBusProcessor processor;
        string subscriptionName;

        public ServiceBusMessenger(IConfig ConfigManager, ILogger Logger = null, Topics Topic = Topics.Status)
        {
            Manager = new ServiceBusManager(ConfigManager, Logger, Topic);
        }

        public ServiceBusManager Manager { get; }

        /// <summary>
        /// Names this party to Service Bus: it is the receiving processor's identifier.
        /// </summary>
        public string Sender { get; set; }
        public string SessionID { get; set; }

        /// <summary>
        /// Makes the subscription with the given filter when the topic does not have it yet, and
        /// remembers it as the one StartListening receives from.
        /// </summary>
        public async Task AddSqlFilterSubscription(string subscriptionName, string sqlFilter)
        {
            this.subscriptionName = subscriptionName;
            if (!await Manager.SubscriptionExists(subscriptionName))
            {
                await Manager.CreateSubscriptionWithSqlFilter(subscriptionName, sqlFilter);
                Manager.logger.LogInformation($"Created subscription {Manager.Topic}/{subscriptionName} with sql filter '{sqlFilter}'");
            }
        }

        public async Task StartListening()
        {
            if (processor != null) return;
            processor = Manager.Client.CreateProcessor(Manager.Topic, subscriptionName, new ServiceBusProcessorOptions { Identifier = Sender });
            processor.ProcessMessageAsync += args =>
            {
                ProcessMessage(args.Message);
                return Task.CompletedTask;
            };
            processor.ProcessErrorAsync += args =>
            {
                Manager.logger.LogError(args.Exception, $"Service Bus {args.EntityPath}: {args.ErrorSource}");
                return Task.CompletedTask;
            };
            await processor.StartProcessingAsync();
        }

        public async Task StopListening()
        {
            if (processor == null) return;
            var stopping = processor;
            processor = null;
            await stopping.StopProcessingAsync();
            await stopping.DisposeAsync();
        }

        /// <summary>
        /// Reads the message's JSON body as the type its ContentType names and raises the
        /// matching Moderator event. The processor calls it for each message it receives.
        /// </summary>
        internal void ProcessMessage(ServiceBusReceivedMessage message)
        {
            string body = message.Body.ToString();
            switch (message.ContentType)
            {
                case nameof(StatusUpdateMessage):
                    Moderator.Current.OnStatusUpdateMessage(this, JsonConvert.DeserializeObject<StatusUpdateMessage>(body));
                    break;
                case nameof(OptStatusDetail):
                    Moderator.Current.OnOptStatusDetail(this, JsonConvert.DeserializeObject<OptStatusDetail>(body));
                    break;
                case nameof(OptStatusDetailGroup):
                    Moderator.Current.OnOptStatusDetailGroup(this, JsonConvert.DeserializeObject<OptStatusDetailGroup>(body));
                    break;
                case nameof(CommandRequest):
                    Moderator.Current.OnCommandRequest(this, JsonConvert.DeserializeObject<CommandRequest>(body));
                    break;
                case nameof(OptimizerRequest):
                    Moderator.Current.OnOptimizerRequest(this, JsonConvert.DeserializeObject<OptimizerRequest>(body));
                    break;
                case nameof(FileChangedMessage):
                    Moderator.Current.OnFileChangedMessage(this, JsonConvert.DeserializeObject<FileChangedMessage>(body));
                    break;
                case nameof(WorkerRequestScenario):
                    Moderator.Current.OnWorkerRequest(this, JsonConvert.DeserializeObject<WorkerRequestScenario>(body));
                    break;
                case nameof(WorkerRequestDistributionPrep):
                    Moderator.Current.OnWorkerRequest(this, JsonConvert.DeserializeObject<WorkerRequestDistributionPrep>(body));
                    break;
                default:
                    Moderator.Current.OnServiceBusMessage(this, message);
                    break;
            }
        }

        public async Task SendMessage(WorkerRequestScenario message)
        {
            await Manager.RequestSender.SendMessageAsync(message.ToSBMessage(message.UserID));
        }
        public async Task SendMessage(WorkerRequestDistributionPrep message)
        {
            await Manager.RequestSender.SendMessageAsync(message.ToSBMessage(message.UserID));
        }
        public async Task SendMessage(CommandRequest message)
        {
            await Manager.StatusSender.SendMessageAsync(message.ToSBMessage(message.UserID));
        }
        public async Task SendMessage(OptimizerRequest message)
        {
            await Manager.StatusSender.SendMessageAsync(message.ToSBMessage(message.UserID));
        }
    }
}
