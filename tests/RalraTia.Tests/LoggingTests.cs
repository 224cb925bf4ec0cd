using Microsoft.Extensions.Logging;
using RalraTia.Logging;
using Xunit;

namespace RalraTia.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LoggersCanBeMadeBeforeTheProgramSetsTheFactory()
        {
            var logger = MyLoggerFactory.CreateLogger("early");
            logger.LogInformation("written nowhere");
            Assert.NotNull(logger);
        }
    }
}
