/*
 * Wraps Azure Service Bus access for one topic, building clients and senders from the IConfig
 * values on first use. An administration client and a messaging client are each created once,
 * using the configured token credential when there is one and the connection string otherwise. The
 * messaging client then produces cached senders for the current Topic and for the fixed Request
 * and Heartbeat topics. The management methods create or inspect that topic and its subscriptions,
 * and they always act on the current Topic. Close shuts the senders and disposes the client, and
 * the finalizer starts Close without waiting for it.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Azure;
using Azure.Core;
using Azure.Identity;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;

using Azure.Security.KeyVault.Secrets;
using System.Dynamic;
using Azure.Storage.Blobs;
using RalraTia.Model;
using RalraTia.Model.Enums;
using RalraTia.Logging;


namespace RalraTia.Core.Azure
{
    public class ServiceBusManager
    {
        IConfig configMan;
        ILogger _logger;
        string topic;
        ServiceBusAdministrationClient managementClient;
        ServiceBusClient _client;
        ServiceBusSender _statusSender, _requestSender, _HeartbeatSender;
        /// <summary>
        /// Defaults to two hours and is copied into every subscription built by
        /// GetSubscriptionOptions. Setting it to null leaves that setting at the service default.
        /// </summary>
        public TimeSpan? AutoDeleteOnIdle { get; set; } = TimeSpan.FromHours(2);
        public ServiceBusManager(IConfig ConfigManager, ILogger Logger, Topics Topic)
        {
            _logger = Logger; 
            this.configMan = ConfigManager;
            // Goes through the Topic setter, which also resets the status sender. Here that sender
            // is still null, so nothing is closed.
            this.Topic = Topic.ToString();
        }
        ~ServiceBusManager()
        {
            // Not waited on: blocking the finalizer thread on a network close can hang it.
            _ = Close();
        }
        /// <summary>
        /// Falls back to a factory logger named "ServiceBusManager" when the constructor was given
        /// a null logger.
        /// </summary>
        public ILogger logger
        {
            get
            {
                if (_logger == null)
                    _logger = MyLoggerFactory.CreateLogger("ServiceBusManager");
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

    
        public string Topic { get { return topic; } 
            set {
                // Only a real change of name resets the sender. Assigning null through
                // StatusSender closes the old sender and waits for it, so the next read of
                // StatusSender creates a sender for the new topic.
                if (topic != value) { topic = value; StatusSender = null; }
            }   }
        internal ServiceBusAdministrationClient ManagementClient
        {
            get
            {
                if (managementClient == null)
                {
                    // The cast yields null when the configured credential is absent or is not a
                    // TokenCredential, and the code then falls back to the connection string.
                    var tokenCredential = configMan.TokenCredential as TokenCredential;
                    if (tokenCredential != null)
                    {
                        managementClient = new ServiceBusAdministrationClient(configMan.ServiceBusEndPoint, tokenCredential);
                    }
                    else
                    { managementClient = new ServiceBusAdministrationClient(configMan.SBConnectionString); }
                }
                return managementClient;
            }
        }
        public ServiceBusClient Client
        {
            get
            {
                if (_client == null)
                {
                    ServiceBusClientOptions options = new ServiceBusClientOptions
                    {
                        TransportType = ServiceBusTransportType.AmqpWebSockets
                    };

                    var tokenCredential = configMan.TokenCredential as TokenCredential;
                    if (tokenCredential != null)
                    {
                        _client = new ServiceBusClient(configMan.ServiceBusEndPoint, tokenCredential, options);
                    }
                    else
                    {
                        _client = new ServiceBusClient(configMan.SBConnectionString, options);
                    }
                }
                return _client;
            }
        }
        public ServiceBusSender StatusSender
        {
            get
            {
                if (_statusSender == null)
                {
                    // The sender is bound to the Topic value at the moment of first access, and
                    // the Topic setter is what invalidates it later.
                    _statusSender = Client.CreateSender(Topic);
                }
                return _statusSender;
            }
            set
            {
                // Assigning the same instance does nothing. Any other value, null included, first
                // closes the current sender and blocks until that finishes. Assigning null forces
                // the getter to create a fresh sender.
                if (_statusSender != value)
                {
                    if (_statusSender != null)
                        _statusSender.CloseAsync().Wait();
                    _statusSender = value;
                }
            }
        }
        public ServiceBusSender RequestSender
        {
            get
            {
                // Always targets the Request topic name, whatever Topic is set to.
                if (_requestSender == null)
                    _requestSender = Client.CreateSender(Topics.Request.ToString());
                return _requestSender;
            }
            set
            {
                if (_requestSender != value)
                {
                    if (_requestSender != null)
                        _requestSender.CloseAsync().Wait();
                    _requestSender = value;
                }
            }
        }
        public ServiceBusSender HeartbeatSender
        {
            get
            {
                if (_HeartbeatSender == null)
                    _HeartbeatSender = Client.CreateSender(Topics.Heartbeat.ToString());
                return _HeartbeatSender;
            }
            set
            {
                if (_HeartbeatSender != value)
                {
                    if (_HeartbeatSender != null)
                        _HeartbeatSender.CloseAsync().Wait();
                    _HeartbeatSender = value;
                }
            }
        }
        public async Task<TopicProperties> CreateTopic(bool deleteIfExists = false)
        {
            // With deleteIfExists an existing topic is dropped and recreated, which also removes
            // its subscriptions. Without it, the existing topic's properties are returned
            // unchanged. New topics get the service default options.
            if (await ManagementClient.TopicExistsAsync(Topic))
            {
                logger.LogInformation($"Topic {Topic} already exists.");
                if (deleteIfExists)
                {
                    await ManagementClient.DeleteTopicAsync(Topic);
                    return await ManagementClient.CreateTopicAsync(Topic);
                }
                else
                {
                    return await ManagementClient.GetTopicAsync(Topic);
                }
            }
            else
            {
                logger.LogInformation($"Creating topic {Topic}");
                return await ManagementClient.CreateTopicAsync(Topic);
            }
        }

        public async Task<SubscriptionProperties> CreateSubscription(string subscriptionName)
        {
            logger.LogInformation("Creating Subscription "+Topic+"/"+subscriptionName);
            // Lock duration, user metadata and auto-delete come from GetSubscriptionOptions.
            var opts = GetSubscriptionOptions(Topic, subscriptionName);
            return await ManagementClient.CreateSubscriptionAsync(opts);
        }
        public async Task<SubscriptionProperties> CreateSubscriptionWithSqlFilter(string subscriptionName, string sqlFilter, string filterName = "Default")
        {
            // Passing a rule at creation makes the subscription start with this filter instead of
            // the service's default match-all rule. The filterName parameter defaults to
            // "Default".
            var rule = new CreateRuleOptions(filterName, new SqlRuleFilter(sqlFilter));
            return await ManagementClient.CreateSubscriptionAsync(GetSubscriptionOptions(Topic, subscriptionName), rule);
        }
        public async Task<bool> SubscriptionExists(string subscriptionName)
        {
            return await ManagementClient.SubscriptionExistsAsync(Topic, subscriptionName);
        }
        public async Task<SubscriptionProperties> CreateSubscriptionWithCorrelationFilter(string subscriptionName, string correlationID, string filterName = "Default")
        {
            logger.LogInformation($"Creating subscription {Topic}/{subscriptionName} with correlation filter = '{correlationID}'");
            // This string constructor matches messages whose CorrelationId equals correlationID.
            var rule = new CreateRuleOptions(filterName, new CorrelationRuleFilter(correlationID));
            return await ManagementClient.CreateSubscriptionAsync(GetSubscriptionOptions(Topic, subscriptionName), rule);
        }

        public async Task AddSqlFilter(string subscriptionName, string filterName, string sqlFilter)
        {
            var rule = new CreateRuleOptions(filterName, new SqlRuleFilter(sqlFilter));
            // Adds a rule next to the subscription's existing rules, and a message matching any
            // one rule is delivered. If a match-all rule remains, this filter does not narrow what
            // arrives.
            await ManagementClient.CreateRuleAsync(Topic, subscriptionName, rule);
                logger.LogInformation($"Created sql filter  '{sqlFilter}'");
        }
        public async Task AddCorrelationFilter(string subscriptionName, string filterName, CorrelationRuleFilter filter)
        {
            var rule = new CreateRuleOptions(filterName, filter);
            await ManagementClient.CreateRuleAsync(Topic, subscriptionName, rule);
            logger.LogInformation("Created correlation filter " + filterName);
        }
        /// <summary>
        /// Builds the settings shared by all subscription creation paths here. Example: with UserID
        /// "u1" and the default AutoDeleteOnIdle, a subscription gets a 5-minute lock, "u1" as
        /// metadata and a 2-hour idle delete.
        /// </summary>
        CreateSubscriptionOptions GetSubscriptionOptions(string topic, string subscriptionName)
        {
            var subscriptionOptions = new CreateSubscriptionOptions(topic, subscriptionName);
            subscriptionOptions.LockDuration = TimeSpan.FromMinutes(5);
            if (!string.IsNullOrEmpty(configMan.UserID))
                subscriptionOptions.UserMetadata = configMan.UserID;
            if(AutoDeleteOnIdle.HasValue)
            {
                subscriptionOptions.AutoDeleteOnIdle = AutoDeleteOnIdle.Value;
            }
            return subscriptionOptions;
        }
        public async Task<SubscriptionRuntimeProperties> GetSubscriptionDetails(string subscriptionName)
        {
            // The runtime properties include the subscription's message counts.
            return await ManagementClient.GetSubscriptionRuntimePropertiesAsync(Topic,subscriptionName);
        }
        public async Task Close()
        {
            // Senders are closed before the client that created them is disposed. Each field is
            // nulled so the property getters rebuild everything later, which lets the manager be
            // reused or closed again.
            if(_statusSender != null)
            {
                await _statusSender.CloseAsync();
                _statusSender = null;
            }
            if (_requestSender != null)
            {
                await _requestSender.CloseAsync();
                _requestSender = null;
            }
            if (_HeartbeatSender != null)
            {
                await _HeartbeatSender.CloseAsync();
                _HeartbeatSender = null;
            }
            if (_client != null)
            {
                await _client.DisposeAsync();
                _client = null;
            }
        }
    }
}
