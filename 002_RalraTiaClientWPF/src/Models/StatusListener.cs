/*
 * Listens on the "client-status-update" queue using the user connection string and rebroadcasts
 * each StatusUpdateMessage on the default weak-reference messenger. Listening starts as soon as an
 * instance is built.
 */
using CommunityToolkit.Mvvm.Messaging;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Model;

namespace RalraTia.Client.WPF.Models
{
    public class StatusListener
    {
        QueueStorage<StatusUpdateMessage> queue;

        public StatusListener()
        {
            queue = new QueueStorage<StatusUpdateMessage>(Config.Current, "client-status-update");
            queue.QueueConnString = Config.Current.UserConnectionString;
            queue.MessageReceived += Queue_MessageReceived;
            queue.StartListening();
        }

        void Queue_MessageReceived(object sender, StatusUpdateMessage e)
        {
            WeakReferenceMessenger.Default.Send(e);
        }
    }
}
