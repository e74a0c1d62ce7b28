/*
 * Builds the scripted request that makes one account's external browser sync its groups. It
 * mirrors the pages sync item and differs only in the script call and the navigation URL, which
 * comes from the account's GroupSyncUrl. The account's UniqueName is handed to the base
 * constructor together with the three callbacks that the inherited pipeline invokes around the
 * send.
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
    public class SyncGroupsPublisherItem : PublisherItem
    {
        public Account Account { get; set; }

     
            public SyncGroupsPublisherItem(Account account, Action<ProcessingItem, PublisherItem> beforeSendCallback, Action<ProcessingItem, PublisherItem> successCallback, Action<ProcessingItem, PublisherItem> errorCallback)
            : base(account.UniqueName,  beforeSendCallback, successCallback, errorCallback)
        {
            this.Account = account;
        }

        public override void AsyncExecute(IAppRuntime runtime)
        {
            ProcessingItem processingItem = new ProcessingItem();
            processingItem.OperationData = new FbOperationData();
            // PlatformRoot fills {0} and the operation code fills {1}, following the order of
            // ExecuteParameters below.
            processingItem.OperationData.JsExecuteFormatCall = "{0}_SyncGroups({1})";
            processingItem.OperationData.WaitingTimeBeforeFirstCheck = 30;
            processingItem.OperationData.WaitingTimeTotal = 40;
            // The browser is sent to the group-sync page, so the script runs in that page's
            // context.
            processingItem.OperationData.NavigateURL = Account.AccountEp.GroupSyncUrl;
            processingItem.OperationData.MinimumWaitTimeSeconds = 10;
            // The invariant culture keeps the operation code's text identical on every machine
            // locale.
            processingItem.ExecuteParameters = new string[] { Account.PlatformRoot, processingItem.OperationUniqueCode.ToString(CultureInfo.InvariantCulture) };
            // Status checks take no arguments, so an empty array is passed rather than null.
            processingItem.CheckStatusParameters = new string[] { };
            StartExecution(runtime,processingItem);
        }
      
    }
}
