/*
 * Wraps a NavigateRequest in a ValueChangedMessage and sends it under its own type. Only
 * recipients registered for NavigateRequestMessenger receive it.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace RalraTia.Client.WPF.Messages
{
    public class NavigateRequestMessenger : ValueChangedMessage<NavigateRequest>
    {
        public NavigateRequestMessenger(NavigateRequest value) : base(value)
        {
        }

        public void Send()
        {
            WeakReferenceMessenger.Default.Send<NavigateRequestMessenger>(this);
        }
    }
}
