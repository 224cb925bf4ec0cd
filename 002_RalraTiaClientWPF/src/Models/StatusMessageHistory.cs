/*
 * Plain record of a status text and its time stamp.
 */
using System;

namespace RalraTia.Client.WPF.Models
{
    public class StatusMessageHistory
    {
        public string StatusMessage { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
