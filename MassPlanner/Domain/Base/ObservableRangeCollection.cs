/*
 * Extends ObservableCollection with bulk operations that write straight to the underlying Items
 * list and then raise one Reset notification, instead of one event per item. A suspend flag can
 * switch notifications off. Every event that gets through is handed to
 * CampaignServices.CheckBeginInvokeOnUI, and exceptions thrown by handlers are logged rather than
 * propagated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ProtoBuf;
using MassPlanner.DTO.Services;

namespace MassPlanner.Domain.Base
{
    [ProtoContract]
    [Serializable]
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null) throw new ArgumentNullException("collection");                                  
            // Writing to Items skips the per-item Add events, so observers learn of all additions
            // only from the single Reset below.
            foreach (var i in collection) { Items.Add(i); }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null) throw new ArgumentNullException("collection");
            // The input is copied first, so passing this collection itself never modifies the list
            // being enumerated. Items that are not present are ignored by Remove.
            foreach (T i in new List<T>(collection)) { Items.Remove(i); }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// This is a single flag, not a counter, so one Resume undoes any number of Suspend calls.
        /// Events raised while it is set are dropped, not queued.
        /// </summary>
        private bool _IsEventSuspended = false;
        public bool IsEventSuspended
        {
            get { return _IsEventSuspended; }
            set { _IsEventSuspended = value; }
        }

        public void SuspendCollectionChangedEvent()
        {
            IsEventSuspended = true;
        }
        public void ResumeCollectionChangedEvent()
        {           
            IsEventSuspended = false;            
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsEventSuspended)
                return;

            // Every change passes through here, including the inherited Add, Remove and Clear, so
            // they are silenced by the flag as well.
            CampaignServices.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    base.OnCollectionChanged(e);
                }
                catch(Exception ex)
                {
                    CampaignServices.LogException(ex, "OnCollectionChanged");
                }
            });
        }

        public void Replace(T item)
        {
            ReplaceRange(new T[] { item });
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null) throw new ArgumentNullException("collection");
            Items.Clear();
            foreach (var i in collection) { Items.Add(i); }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public ObservableRangeCollection() : base() { }
        
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

        public void Randomize()
        {
            var rand = new Random();
            var total = Items.Count();
            // Makes total + 5 random swap attempts, and the picks may repeat. For 3 items that is
            // 8 attempts, and any attempt where both picks are equal is skipped. With an empty
            // list Next(0) returns 0 for both picks, so every pass is skipped.
            for (int i = 0; i < total + 5; i++)
            {
                int p1 = rand.Next(total);
                int p2 = rand.Next(total);

                if (p1 == p2)
                {
                    continue;
                }
                var swap = this.Items[p1];
                this.Items[p1] = this.Items[p2];
                this.Items[p2] = swap;     
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void SendResetNotification()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
