/*
 * Sends log calls through a logger factory built like the client's and catches the items the UI
 * logger raises on Moderator.Current.LogUpdate. Each capture uses its own random category and
 * filters on it, so events from other loggers during the run are ignored. The tests check the
 * level filter, message formatting, and how an exception is split into type, messages, details and
 * stack.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Logging;
using RalraTia.Model;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Shell
{
    public class UILoggerTests
    {
        /// <summary>The log items that reach the options screen's log (through the moderator) for one category.</summary>
        private static List<LogItem> Capture(Action<ILogger> log)
        {
            // The "N" format gives 32 hex digits with no hyphens, which makes the category unique
            // for each call.
            var category = "Shell." + Guid.NewGuid().ToString("N");
            var items = new List<LogItem>();
            // The lock keeps the list consistent if events are raised from more than one thread.
            EventHandler<LogItem> handler = (s, e) => { if (e.Source == category) lock (items) items.Add(e); };
            Moderator.Current.LogUpdate += handler;
            try
            {
                // The client's factory: a minimum level, then the UI logger.
                using var factory = LoggerFactory.Create(builder => builder.SetMinimumLevel(LogLevel.Information).AddUILogger());
                log(factory.CreateLogger(category));
            }
            finally
            {
                // Removing the handler in finally keeps Moderator.Current from holding it after a
                // failing log call.
                Moderator.Current.LogUpdate -= handler;
            }
            // The factory was disposed at the end of the try block, before the handler was
            // removed.
            return items;
        }

        [Fact]
        public void LogLinesAtOrAboveTheLevelReachTheLog()
        {
            var items = Capture(logger =>
            {
                // Debug is below the Information minimum, so only the warning is expected to
                // arrive.
                logger.LogDebug("hidden");
                logger.LogWarning("Disk {Name} is full", "C:");
            });

            var item = Assert.Single(items);
            // The level arrives as the text "Warning", and the template's {Name} is filled with
            // "C:".
            Assert.Equal(("Warning", "Disk C: is full"), (item.Level, item.Message));
            Assert.NotEqual(Guid.Empty, item.LogID);
            Assert.Null(item.ExceptionType);
        }

        [Fact]
        public void AnExceptionGivesItsTypeStackAndEveryInnerMessageWithTheLineAsDetails()
        {
            Exception thrown;
            // The exception is thrown and caught so that it has a stack trace; an exception that
            // was only constructed has a null StackTrace.
            try { throw new InvalidOperationException("outer", new TimeoutException("inner")); }
            catch (Exception ex) { thrown = ex; }

            var item = Assert.Single(Capture(logger => logger.LogError(thrown, "Upload of {File} failed", "a.xlsx")));

            Assert.Equal(typeof(InvalidOperationException).ToString(), item.ExceptionType);
            // With an exception, Message is expected to hold each message of the chain, outer
            // first, each followed by a newline, while the formatted line goes to Details.
            Assert.Equal("outer" + Environment.NewLine + "inner" + Environment.NewLine, item.Message);
            Assert.Equal("Upload of a.xlsx failed", item.Details);
            Assert.Equal(thrown.StackTrace, item.Stack);
        }
    }
}
