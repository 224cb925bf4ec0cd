/*
 * A navigation request with a name and a destination type. Send broadcasts it on the default
 * weak-reference messenger as a NavigateRequest.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace RalraTia.Client.WPF.Messages
{
    public class NavigateRequest
    {
        public string Name { get; set; }
        public NavigateDestTypes DestType { get; set; }

        public void Send()
        {
            WeakReferenceMessenger.Default.Send<NavigateRequest>(this);
        }
    }
}
