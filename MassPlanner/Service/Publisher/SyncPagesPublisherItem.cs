/*
 * Builds the scripted request that makes one account's external browser sync its pages, then
 * passes it to the inherited execution pipeline. The account's UniqueName goes to the base
 * constructor as the key for the work, and the Account is kept so its URLs and platform root can
 * be read when the item runs.
 */
using MassPlanner.DTO.Facebook;
using MassPlanner.Domain;
using MassPlanner.ViewModel;
using ServiceStack;
using System;
 
using System.Globalization;
using MassPlanner.DTO.Facebook.Interfaces;
 

namespace MassPlanner.Service.Publisher
{
    public class SyncPagesPublisherItem : PublisherItem
    {
        public Account Account { get; set; }

        public SyncPagesPublisherItem(Account account, Action<ProcessingItem, PublisherItem> beforeSendCallback, Action<ProcessingItem, PublisherItem> successCallback, Action<ProcessingItem, PublisherItem> errorCallback)
            : base(account.UniqueName, beforeSendCallback, successCallback, errorCallback)
        {
            this.Account = account;
        }

        /// <summary>
        /// A new ProcessingItem is built on every run, so the operation code read below comes from
        /// that fresh instance and is never shared between runs.
        /// </summary>
        public override void AsyncExecute(IAppRuntime runtime)
        {
            ProcessingItem processingItem = new ProcessingItem();
            processingItem.OperationData = new FbOperationData();
            // The ExecuteParameters set below fill these placeholders in order: PlatformRoot for
            // {0}, then the operation code for {1}.
            processingItem.OperationData.JsExecuteFormatCall = "{0}_SyncPages({1})";
            // These timing values are the same ones the group-sync and login items use.
            processingItem.OperationData.WaitingTimeBeforeFirstCheck = 30;
            processingItem.OperationData.WaitingTimeTotal = 40;
            processingItem.OperationData.NavigateURL = Account.AccountEp.PagesSyncUrl;
            processingItem.OperationData.MinimumWaitTimeSeconds = 10;
            // The operation code is formatted with the invariant culture, so the number written
            // into the script never carries culture-specific formatting.
            processingItem.ExecuteParameters = new string[] { Account.PlatformRoot, processingItem.OperationUniqueCode.ToString(CultureInfo.InvariantCulture) };
            processingItem.CheckStatusParameters = new string[] { };
            StartExecution(runtime,processingItem);
        }
      
    }
}
