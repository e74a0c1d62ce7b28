/*
 * Builds the browser operation that checks whether an account is still logged in. It opens the
 * account's wall link and runs the platform's CheckLogin script function. The first status check
 * comes after 30 seconds, the total wait is 40 and the minimum wait is 10.
 */
using System;
using System.Globalization;
using MassPlanner.DTO.Facebook;
using MassPlanner.ViewModel;
using MassPlanner.Domain;
using MassPlanner.DTO.Facebook.Interfaces;
using MassPlanner.DTO.Services;

namespace MassPlanner.Service.Publisher
{
    public class CheckLoginPublisherItem : PublisherItem
    {
        public CheckLoginPublisherItem(Account account, Action<ProcessingItem,PublisherItem> beforeSendCallback, Action<ProcessingItem,PublisherItem> successCallback, Action<ProcessingItem,PublisherItem> errorCallback)
            : base(account.UniqueName,beforeSendCallback,successCallback,errorCallback)
        {
            Account = account;
        }

        public Account Account { get; set; }

        public override void AsyncExecute(IAppRuntime runtime)
        {
            var pi = new ProcessingItem();
            pi.OperationData = new FbOperationData();
            pi.OperationData.JsExecuteFormatCall = "{0}_CheckLogin({1})";
            pi.OperationData.WaitingTimeBeforeFirstCheck = 30;
            pi.OperationData.WaitingTimeTotal = 40;
            pi.OperationData.NavigateURL = Account.AccountEp.WallLink;
            pi.OperationData.MinimumWaitTimeSeconds = 10;


            // One entry per placeholder in JsExecuteFormatCall, in order: the platform root, then
            // this operation's code in invariant culture. No status-check parameters are passed.
            pi.ExecuteParameters = new[] { Account.PlatformRoot, pi.OperationUniqueCode.ToString(CultureInfo.InvariantCulture) };
            pi.CheckStatusParameters = new string[] { };
            StartExecution(runtime,pi);
        }
    }
}
