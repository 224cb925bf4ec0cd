/*
 * Declares OptResultTypes with exactly two values, In and Out, numbered 0 and 1 by default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using RalraTia.Client.WPF.Helpers;
using RalraTia.Client.WPF.Messages;

namespace RalraTia.Client.WPF.Models
{
    public enum OptResultTypes
    {
        In, Out
    }
}
