/*
 * Keeps one account's queue of publishing items and feeds them one at a time to that account's
 * runtime. The head of the queue is the current item. ExecuteSenderStep, called repeatedly from
 * outside, reserves the runtime and starts the head. The item's Finalized event removes it and
 * clears the current slot, so the next step can start the following item. Browser messages are
 * forwarded to the runtime taken last, and these methods touch the queue only under the sync lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.Service;
using MassPlanner.DTO.Facebook.Interfaces;
using MassPlanner.DTO.Utils.DesignByContract;

namespace MassPlanner.ViewModel
{
    public class Publisher
    {
        #region Fields
        /// <summary>
        /// Non-null while an item runs; it is the queue head, so removing index 0 when the item
        /// finalizes removes it.
        /// </summary>
        private PublisherItem currentItem;
        /// <summary>
        /// Set by ExecuteSenderStep even when the reservation fails; browser messages are forwarded
        /// to it.
        /// </summary>
        private AppRuntime currentItemRuntime;
        #endregion
        #region Properties
        public MassPlanner.Domain.Account Account { get; set; }
        public string UniqueAccountName { get; set; }

        public AppRuntimePoolService AppRuntimePoolService { get; set; }

        public List<PublisherItem> Queue { get; set; }
        #endregion
        #region Fields

        private Object sync = new object();


        #endregion
        #region Constructors

        public Publisher(string accountUniqueName, AppRuntimePoolService appRuntimePoolService)
        {
            UniqueAccountName = accountUniqueName;
            AppRuntimePoolService = appRuntimePoolService;
            Queue = new List<PublisherItem>();
        }
        #endregion
        #region PublicMethods

        /// <summary>
        /// Get a snapshot copy of the queue.
        /// </summary>
        public List<PublisherItem> GetQueueCopy()
        {
            lock (sync)
            {
                return Queue.ToList();
            }
        }

        public PublisherItem GetCurrentItem()
        {
            lock (sync)
            {
                if (currentItem != null)
                    return currentItem;

                //we need to find the next item
                if (Queue.Count == 0)
                    return null;

                //return the first element
                currentItem = Queue.FirstOrDefault();
                return currentItem;
            }
        }
        public void ProcessMessageFromEmbeddedBrowser(DTO.Facebook.ProcessingItemStatus itemStatus)
        {
            // Messages that arrive before any step has taken a runtime are dropped.
            if (currentItemRuntime == null)
                return;
            currentItemRuntime.ProcessMessageFromEmbeddedBrowser(itemStatus);
        }

        public void ExecuteSenderStep()
        {
            // Nothing happens while an item is running or the queue is empty.
            if (!HasNextItem())
                return;

            var runtime = AppRuntimePoolService.GetRuntime(UniqueAccountName);
            if (runtime == null) //the account is not registered.
                return;

            this.currentItemRuntime = runtime;    
            
            // Returns false when the runtime is busy or no new browser may be created; the item
            // then waits for a later step.
            if (runtime.ReserveRuntime())
            {

                // This local shadows the field; GetCurrentItem sets the field under the lock.
                var currentItem = GetCurrentItem();
                if (currentItem == null)
                {
                    runtime.ReleaseRuntime();
                    return;
                }
                runtime.AllowConnectedItemInCaseOfSuccess = currentItem.AllowConnectedItemInCaseOfSuccess;
                // ItemFinalized removes this handler, so each run subscribes only once.
                currentItem.Finalized += ItemFinalized;
                //we have the thread
                currentItem.AsyncExecute(runtime);
            }
        }

        private void ItemFinalized()
        {
            lock (sync)
            {
                currentItem.Finalized -= ItemFinalized;
                if (Queue.Count > 0)
                {
                    // Removes the head, which is the item that just finished.
                    Queue.RemoveAt(0);
                }
                currentItem = null;
            }
        }

        private bool HasNextItem()
        {
            lock (sync)
            {
                return Queue.Count > 0 && currentItem == null;
            }

        }



        public void Schedule(PublisherItem item)
        {
            lock (sync)
            {
                
                Queue.Add(item);
            }
        }
        public void ForceRemoveItems(IEnumerable<PublisherItem> items)
        {
            lock (sync)
            {
                foreach (var item in items)
                {
                    // The running item is never removed, and items that are not in the queue are
                    // ignored.
                    if (Queue.Contains(item) && currentItem != item)
                    {
                        Queue.Remove(item);
                    }
                }
            }
        }
        public void ScheduleConnectedItem(PublisherItem item)
        {
            lock (sync)
            {
                // Index 1 places the item right after the head, ahead of everything else: [A, B,
                // C] becomes [A, D, B, C]. With zero or one item in the queue, the item is
                // appended.
                if (Queue.Count <= 1)
                {
                    Queue.Add(item);
                    return;
                }
                Queue.Insert(1,item);
            }
        }
        #endregion

    }
}
