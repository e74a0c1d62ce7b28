/*
 * Builds the browser operation that publishes one scheduled post. It opens the destination link
 * and runs the platform's PostPublish script with the text, image flags, source URL and category
 * filters. Item must be set before AsyncExecute, since Post and NavigateURL both read it.
 */
using System;
using System.Globalization;
using MassPlanner.DTO.Facebook;
using MassPlanner.ViewModel;
using MassPlanner.DTO.Facebook.Interfaces;
using MassPlanner.Domain;
using System.Linq;
using MassPlanner.DTO.Services;
using ServiceStack;

namespace MassPlanner.Service.Publisher
{

    public class PostPublisherItem : PublisherItem
    {
        public PostPublisherItem(Account account, Action<ProcessingItem, PublisherItem> beforeSendCallback,
            Action<ProcessingItem, PublisherItem> successCallback, Action<ProcessingItem, PublisherItem> errorCallback)
            : base(account.UniqueName, beforeSendCallback, successCallback, errorCallback)
        {
            Account = account;
        }

        public Account Account { get; set; }

        public HistoryScheduleItem Item { get; set; }

        public string PostText
        {
            get; set;
        }

        public Campaign Campaign { get; set; }

        public Post Post
        {
            get
            {
                return Item.Post;
            }
        }

        public string SourceUrl { get; set; }

        public string[] ValidCategories { get; set; }

        public string[] InvalidCategories { get; set; }

        public bool ChooseFirstCateg { get; set; }

        public override void AsyncExecute(IAppRuntime runtime)
        {
            var pi = new ProcessingItem();
            pi.OperationData = new FbOperationData();
            pi.OperationData.JsExecuteFormatCall = "{0}_PostPublish({1},{2},{3},{4},{5},{6},{7},{8})";
            pi.OperationData.WaitingTimeBeforeFirstCheck = 30;
            pi.OperationData.WaitingTimeTotal = 80;
            pi.OperationData.NavigateURL = Item.Destination.Link;
            pi.OperationData.MinimumWaitTimeSeconds = 10;
            // Each image resource is mapped to its full path through the post's ResourcesRegistry.
            pi.OperationData.ImagesPaths = Post.ImageResources.Select(x => Post.ResourcesRegistry.GetFullImagePath(x)).ToArray();
            if (Post.ImageResources.Any())
            {
                // Posts with images get 140 seconds in total instead of 80.
                pi.OperationData.WaitingTimeTotal = 140;
            }
            // Strings are JSON-encoded, so they become quoted, escaped JSON strings; a null
            // PostText or SourceUrl becomes empty text.
            var textJson = (PostText??"").ToJson();
            var sourceUrlJson = (SourceUrl??"").ToJson();
            var validCategoriesJson = ValidCategories.ToJson();
            var invalidCategoriesJson = InvalidCategories.ToJson();
            // Nine entries for the nine placeholders, in order: platform root, operation code,
            // text, has-images flag, more-than-one-image flag, source URL, valid categories,
            // invalid categories, and ChooseFirstCateg as 1 or 0.
            pi.ExecuteParameters = new[] { Account.PlatformRoot, pi.OperationUniqueCode.ToString(CultureInfo.InvariantCulture),
                textJson , Post.ImageResources.Any()?"1":"0", Post.ImageResources.Count()>1?"1":"0", sourceUrlJson, validCategoriesJson,invalidCategoriesJson, ChooseFirstCateg ? "1":"0"};
            pi.CheckStatusParameters = new string[] { };
            StartExecution(runtime, pi);
        }
    }
}
