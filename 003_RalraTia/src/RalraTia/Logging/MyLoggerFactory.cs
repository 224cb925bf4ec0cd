using Microsoft.Extensions.Logging;

namespace RalraTia.Logging
{
    /// <summary>
    /// The logger factory every part shares. Until the program sets LogFactory, loggers come
    /// from an empty factory and write nothing.
    /// </summary>
    public static class MyLoggerFactory
    {
        public static ILoggerFactory LogFactory { get; set; } = new LoggerFactory();

        public static ILogger CreateLogger(string categoryName)
        {
            return LogFactory.CreateLogger(categoryName);
        }
    }
}
