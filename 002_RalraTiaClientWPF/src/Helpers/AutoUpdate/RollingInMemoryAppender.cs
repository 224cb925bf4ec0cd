/*
 * A log4net appender that keeps recent logging events in memory, in one static collection shared
 * by every instance. A timer started in the constructor checks every three seconds, after a
 * five-second delay. Once the collection reaches EventCount plus FlushThreshold entries, the timer
 * shrinks it to the newest EventCount events by timestamp, which is also what Logs returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using log4net.Appender;
using log4net.Core;

using MoreLinq;

namespace RalraTia.Client.WPF.Helpers.AutoUpdate
{
    public class RollingInMemoryAppender : MemoryAppender
    {
        private static readonly SmartCollection<LoggingEvent> CachedEvents = new SmartCollection<LoggingEvent>();
        private readonly Timer _FlushTimer;
        private readonly object _lock = new object();

        public int EventCount { get; set; } = 100;
        public int FlushThreshold { get; set; } = 50;

        public RollingInMemoryAppender()
        {
            _FlushTimer = new Timer(new TimerCallback(arg =>
            {
                lock (_lock)
                {
                    // With the defaults, trimming starts at 150 events and leaves 100; reading
                    // Logs re-enters _lock, which Monitor allows on the same thread.
                    if (CachedEvents.Count >= (EventCount + FlushThreshold))
                    {
                        var events = Logs;
                        CachedEvents.Clear();
                        CachedEvents.AddRange(events);
                        Clear();
                    }
                }
            }), null, 5000, 3000);
        }

        public LoggingEvent[] Logs
        {
            get { lock (_lock) return CachedEvents.OrderBy(l => l.TimeStamp).TakeLast(EventCount).ToArray(); }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            lock (_lock)
                CachedEvents.Add(loggingEvent);
        }
    }
}
