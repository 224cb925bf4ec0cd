using System;

namespace RalraTia.Client.WPF.Models
{
    /// <summary>
    /// Provides a point in space for a DateTime valued independent variable and double valued dependent value.
    /// </summary>
    public class ChartDateTimeDataPoint 
    {
        public ChartDateTimeDataPoint(DateTime date, double value)
        {
            Date = date;
            Value = value;
        }

        /// <summary>
        /// Corresponds roughly to represent an x value of a graph.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Corresponds roughly to represent a Y value of a graph.
        /// </summary>
        public double Value { get; set; }
    }
}
