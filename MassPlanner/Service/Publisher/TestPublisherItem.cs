/*
 * A diagnostic publisher item that needs no account. It loads a fixed public page and runs a
 * literal script that has no placeholders, using shorter timings than the account items, and it
 * goes through the same inherited execution pipeline. Only the unique account name given to the
 * constructor ties it to a runtime.
 */
using MassPlanner.DTO.Facebook;
using MassPlanner.ViewModel;
using ServiceStack;
using System;
using MassPlanner.DTO.Facebook.Interfaces;

namespace MassPlanner.Service.Publisher
{
    public class TestPublisherItem : PublisherItem
    {
        public TestPublisherItem(string uniqueAccountName,  Action<ProcessingItem, PublisherItem> beforeSendCallback, Action<ProcessingItem, PublisherItem> successCallback, Action<ProcessingItem, PublisherItem> errorCallback) : base(uniqueAccountName, beforeSendCallback, successCallback, errorCallback)
        {
           
        }

        /// <summary>
        /// ExecuteParameters is never assigned here, because the script literal has no placeholders
        /// to fill.
        /// </summary>
        public override void AsyncExecute(IAppRuntime runtime)
        {

            ProcessingItem processingItem = new ProcessingItem();
            processingItem.OperationData = new FbOperationData();
            processingItem.OperationData.JsExecuteFormatCall = "alert('23');";
            // The minimum wait of 12 seconds equals the total wait of 12, while the first check
            // comes at 10.
            processingItem.OperationData.WaitingTimeBeforeFirstCheck = 10;
            processingItem.OperationData.WaitingTimeTotal = 12;
            processingItem.OperationData.NavigateURL = "http://www.google.com";
            processingItem.OperationData.MinimumWaitTimeSeconds = 12;
            processingItem.CheckStatusParameters = new string[] { };

            StartExecution(runtime,processingItem);
             
        }
    }
}
