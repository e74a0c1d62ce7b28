/*
 * Base for one browser operation in the publishing queue. A subclass fills a ProcessingItem in
 * AsyncExecute and calls StartExecution. StartExecution runs BeforeSendCallback at once and
 * registers success and error handlers with the runtime. Whichever outcome arrives, its callback
 * runs and Finalized is raised afterwards, even if that callback throws.
 */
using System;
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO.Facebook.Interfaces;
using MassPlanner.DTO.Services;

namespace MassPlanner.ViewModel
{
    public class PublisherItem
    {
        public event Action Finalized;

        protected void OnFinalized()
        {
            if (Finalized != null) Finalized();
        }

        public bool AllowConnectedItemInCaseOfSuccess { get; set; }

        /// <summary>
        /// Does nothing here; subclasses override it.
        /// </summary>
        public virtual void AsyncExecute(IAppRuntime runtime)
        {
        }

        public PublisherItem(string uniqueAccountName, Action<ProcessingItem, PublisherItem> beforeSendCallback, Action<ProcessingItem, PublisherItem> successCallback,
            Action<ProcessingItem, PublisherItem> errorCallback)
        {
            SuccessCallback = successCallback;
            ErrorCallback = errorCallback;
            BeforeSendCallback = beforeSendCallback;
            UniqueAccountName = uniqueAccountName;
        }

        public Action<ProcessingItem, PublisherItem> SuccessCallback { get; set; }
        public Action<ProcessingItem, PublisherItem> ErrorCallback { get; set; }
        public Action<ProcessingItem, PublisherItem> BeforeSendCallback { get; set; }

        protected void StartExecution(IAppRuntime runtime, ProcessingItem pi)
        {
            // BeforeSendCallback runs synchronously on the calling thread, before the item is
            // handed to the runtime.
            if (BeforeSendCallback != null)
            {
                BeforeSendCallback(pi, this);
            }

            runtime.SetProcessingItem(pi)
                .SetSuccess(() =>
                {
                    try
                    {
                        if (SuccessCallback != null)
                        {
                            SuccessCallback(pi, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from SuccessCallback is logged, not rethrown, and the
                        // finally block still raises Finalized.
                        CampaignServices.LogException(ex, "StartExecution - SetSuccess");
                    }
                    finally
                    {
                        OnFinalized();
                    }

                })
                .SetError(
                    (errorCode, logData) =>
                        {
                            // errorCode and logData are ignored; ErrorCallback receives only the
                            // item and this publisher.
                            try
                            {
                                if (ErrorCallback != null)
                                {
                                    ErrorCallback(pi, this);
                                }
                            }
                            catch (Exception ex)
                            {
                                CampaignServices.LogException(ex, "StartExecution - SetError");
                            }
                            finally
                            {
                                OnFinalized();
                            } 
                        });

        }

        /// <summary>
        /// Stored by the constructor; not read in this class.
        /// </summary>
        protected string UniqueAccountName { get; set; }
    }
}
