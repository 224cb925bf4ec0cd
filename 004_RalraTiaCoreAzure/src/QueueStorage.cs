/*
 * Listens on one storage queue. StartListening creates the queue when it is missing, then keeps
 * receiving: each message's JSON text is read as a T, raised through MessageReceived and then
 * deleted from the queue. When the queue is empty it waits a second before asking again. The queue
 * is reached through QueueConnString, which starts as the config's UserConnectionString.
 */
using System;
using System.Threading.Tasks;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using Newtonsoft.Json;

namespace RalraTia.Core.Azure
{
    public class QueueStorage<T>
    {
        QueueClient _queue;

        public QueueStorage(IConfig config, string queueName)
        {
            ConfigManager = config;
            QueueName = queueName;
            QueueConnString = ConfigManager.UserConnectionString;
        }

        public IConfig ConfigManager { get; }
        public string QueueName { get; }
        public string QueueConnString { get; set; }

        public event EventHandler<T> MessageReceived;

        internal QueueClient Queue
        {
            get
            {
                if (_queue == null)
                    _queue = new QueueClient(QueueConnString, QueueName);
                return _queue;
            }
        }

        public async Task StartListening()
        {
            await Queue.CreateIfNotExistsAsync();
            while (true)
            {
                QueueMessage[] messages = (await Queue.ReceiveMessagesAsync()).Value;
                foreach (var message in messages)
                {
                    MessageReceived?.Invoke(this, JsonConvert.DeserializeObject<T>(message.Body.ToString()));
                    await Queue.DeleteMessageAsync(message.MessageId, message.PopReceipt);
                }
                if (messages.Length == 0)
                    await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }
    }
}
