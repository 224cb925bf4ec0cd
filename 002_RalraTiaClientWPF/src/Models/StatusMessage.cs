/*
 * Plain record of a status text and the time it was received.
 */
using System;

namespace RalraTia.Client.WPF.Models
{
    public class StatusMessage
    {
        public string StatusMsg { get; set; }
        public DateTime ReceivedOn { get; set; }
    }
}
