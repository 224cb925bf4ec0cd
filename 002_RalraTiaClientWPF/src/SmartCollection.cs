/*
 * An ObservableCollection that can hold back CollectionChanged so a bulk load raises one Reset
 * instead of one Add per item. A private flag gates OnCollectionChanged; AddRange sets it, appends
 * through InsertItem and clears it in a finally block, so an exception mid-load still switches
 * notifications back on. Only CollectionChanged is gated; the base class still raises Count and
 * indexer changes for each item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RalraTia.Client.WPF
{
    public class SmartCollection<T> : ObservableCollection<T>
    {
        private bool _suspendCollectionChangeNotification;

        public SmartCollection() : base()
        {
            _suspendCollectionChangeNotification = false;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suspendCollectionChangeNotification)
            {
                base.OnCollectionChanged(e);
            }
        }
        public void SuspendCollectionChangeNotification()
        {
            _suspendCollectionChangeNotification = true;
        }

        public void ResumeCollectionChangeNotification(bool withNotify = false)
        {
            _suspendCollectionChangeNotification = false;
            if (withNotify)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public new void AddRange(IEnumerable<T> items)
        {
            SuspendCollectionChangeNotification();
            try
            {
                foreach (var i in items)
                    InsertItem(Count, i);
            }
            finally
            {
                ResumeCollectionChangeNotification(false);    
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// With SendNotices true each item raises its own Add and no Reset follows; with false the
        /// items arrive silently and one Reset is sent at the end.
        /// </summary>
        public new void AddRange(IEnumerable<T> items, bool SendNotices)
        {
            _suspendCollectionChangeNotification = !SendNotices;
            try
            {
                foreach (var i in items)
                    InsertItem(Count, i);
            }
            finally
            {
                ResumeCollectionChangeNotification(false);
                if (!SendNotices)
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Clear raises its own Reset before the new items are added, so listeners see two resets.
        /// </summary>
        public new void Repopulate(IEnumerable<T> items)
        {
            this.Clear();
            AddRange(items);
        }

        public new void Repopulate(IEnumerable<T> items, bool sendNotices)
        {
            this.Clear();
            AddRange(items, sendNotices);
        }

    }
}
