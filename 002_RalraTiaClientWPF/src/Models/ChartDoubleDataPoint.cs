namespace RalraTia.Client.WPF.Models
{
    /// <summary>
    /// Provides a point in space for a double valued independent variable and double valued dependent value.
    /// </summary>
    public class ChartDoubleDataPoint
    {
        public ChartDoubleDataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Corresponds to represent an x value of a graph.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Corresponds to represent a Y value of a graph.
        /// </summary>
        public double Y { get; set; }
    }
}
