/*
 * A Name and Value string pair with a QuoteParameter flag, carried in OptimizerRequest's parameter
 * lists.
 */
using System;

namespace RalraTia.Model
{
    public class OptParamTransport
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public Boolean QuoteParameter { get; set; }
        public OptParamTransport()
        {
        }
    }
}
