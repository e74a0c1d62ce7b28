/*
 * Builds the scripted login request for one account, with the same timing values and navigation
 * pattern as the sync items. The difference is that it also passes the account's email and
 * password into the script. Before they are embedded, both are turned into JSON string literals,
 * so the finished call stays well-formed script whatever characters the credentials contain.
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
    public class LoginPublisherItem : PublisherItem
    {
        public Account Account { get; set; }

        public LoginPublisherItem(Account account, Action<ProcessingItem, PublisherItem> beforeSendCallback, Action<ProcessingItem, PublisherItem> successCallback, Action<ProcessingItem, PublisherItem> errorCallback)
            : base(account.UniqueName, beforeSendCallback, successCallback, errorCallback)
        {
            this.Account = account;
        }

        public override void AsyncExecute(IAppRuntime runtime)
        {
            ProcessingItem processingItem = new ProcessingItem();
            processingItem.OperationData = new FbOperationData();
            // There are four placeholders, filled in order by PlatformRoot, the operation code,
            // the email and the password.
            processingItem.OperationData.JsExecuteFormatCall = "{0}_Login({1},{2},{3})";
            processingItem.OperationData.WaitingTimeBeforeFirstCheck = 30;
            processingItem.OperationData.WaitingTimeTotal = 40;
            processingItem.OperationData.NavigateURL = Account.AccountEp.LoginUrl;
            processingItem.OperationData.MinimumWaitTimeSeconds = 10;

            // A null email or password is replaced with an empty string before serialising, so the
            // script always receives a string literal ("" in that case). ToJson wraps the value in
            // quotes and escapes quotes and backslashes, which lets it go straight into {2} and
            // {3}.
            string email = (Account.Email ?? "").ToJson();
            string pass = (Account.Password ?? "").ToJson();

            processingItem.ExecuteParameters = new string[] { Account.PlatformRoot, processingItem.OperationUniqueCode.ToString(CultureInfo.InvariantCulture), email, pass };
            processingItem.CheckStatusParameters = new string[] { };
            StartExecution(runtime,processingItem);

             
        }
      
    }
}
