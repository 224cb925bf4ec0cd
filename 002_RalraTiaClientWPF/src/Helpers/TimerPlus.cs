/*
 * Extends System.Timers.Timer to report the milliseconds left until the next Elapsed event. It
 * sets the due time on Start and, when AutoReset is on, after each elapse.
 */
using System;

namespace RalraTia.Client.WPF.Helpers
{
    class TimerPlus : System.Timers.Timer
    {
        private DateTime m_dueTime;

        public TimerPlus()
        {
            this.Elapsed += new System.Timers.ElapsedEventHandler(ElapsedAction);
        }

        protected new void Dispose()
        {
            this.Elapsed -= new System.Timers.ElapsedEventHandler(ElapsedAction);
            base.Dispose();
        }

        public double TimeLeft
        {
            // With Interval 1000, this reads about 700 three tenths of a second after Start. It
            // goes negative after a non-repeating timer has fired.
            get { return (m_dueTime - DateTime.Now).TotalMilliseconds; }
        }

        /// <summary>
        /// Hides the base Start rather than overriding it, so starting through a Timer reference or
        /// through Enabled skips the due-time update.
        /// </summary>
        public new void Start()
        {
            this.m_dueTime = DateTime.Now.AddMilliseconds(this.Interval);
            base.Start();
        }

        private void ElapsedAction(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this.AutoReset)
            {
                this.m_dueTime = DateTime.Now.AddMilliseconds(this.Interval);
            }
        }
    }
}
