/*
 * Describes one user notification: title, description, link, read and expanded state, plus a
 * numeric Code and a SecondaryCode that tie it to its source. Static factories build each kind
 * with a fixed Code and with text formatted from localized templates. The campaign kind also holds
 * the Campaign, and the invalid-account kind holds the account's Id. MarkAsRead changes state only
 * once and reports whether it did.
 */
namespace MassPlanner.Domain
{
    using System;

    using MassPlanner.DTO.Services;
    using MassPlanner.Domain.Base;
    using MassPlanner.Properties;

    [Serializable]
    public class Notification : DomainBase
    {

        /// <summary>
        /// Whether this notification is already read or not
        /// </summary>
        bool isRead = false;

        /// <summary>
        /// Whether this item is visible or not
        /// </summary>
        bool isVisible = false;

        /// <summary>
        /// Title is displayed
        /// </summary>
        string _title;

        /// <summary>
        /// Description is displayed on widen
        /// </summary>
        string description;

        /// <summary>
        /// When clicked goes to this link
        /// </summary>
        string _link;

        /// <summary>
        /// The factories below set it to 12, 50, 51 or 52.
        /// </summary>
        private int _code;

        /// <summary>
        /// An empty Guid unless the invalid-account factory sets it.
        /// </summary>
        private Guid _accountId;

        private Campaign _campaign;

        private string _secondaryCode;

        /// <summary>
        /// Whether this notification is already read or not
        /// </summary>
        public bool IsRead
        {
            get { return isRead; }
            set { isRead = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Text date created
        /// </summary>
        public string CreatedDateText
        {
            // Formats the Created value from the base type on each read; no change event is raised
            // for it.
            get { return CampaignServices.DisplayDateMedium(Created); }
        }

        /// <summary>
        /// Whether this item is visible or not
        /// </summary>
        public bool IsDetailsVisible
        {
            // Backed by the isVisible field.
            get { return isVisible; }
            set { isVisible = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Title is displayed
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Description is displayed on widen
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// When clicked goes to this link
        /// </summary>
        public string Link
        {
            get { return _link; }
            set { _link = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Notification unique code
        /// </summary>
        public int Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Account - generated notification - the account id
        /// </summary>
        public Guid AccountId
        {
            get
            {
                return _accountId;
            }
            set
            {
                _accountId = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Campaign -generated notification
        /// </summary>
        public Campaign Campaign
        {
            get
            {
                return _campaign;
            }
            set { _campaign = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Could be the campaign id or the destination it or any guids randomly generated
        /// </summary>
        public string SecondaryCode
        {
            get
            {
                return _secondaryCode;
            }
            set { _secondaryCode = value; RaisePropertyChanged(); }
        }
        /// <summary>
        /// Returns true only on the change from unread to read; a second call returns false and
        /// raises nothing, so callers can count newly read items.
        /// </summary>
        internal bool MarkAsRead()
        {
            if (IsRead)
            {
                return false;
            }
            else
            {
                IsRead = true;
                return true;
            }
        }

        public static Notification GetTestNotification()
        {
            // Carries no SecondaryCode, AccountId or Campaign.
            return new Notification
            {
                Code=12,
                Title = Localizations.Notifications_TestTitle,
                Description =
                    Localizations.Notifications_TestDescription,
            };
        }

        public static Notification GetLowPostNotification(Campaign campaign)
        {
            // SecondaryCode holds the campaign Id as text. The description template receives the
            // campaign name, then the scheduler's NumberOfPostsToTriggerNotification, in that
            // order, so both campaign and its Scheduler must be non-null.
            return new Notification
            {
                Code = 50,
                SecondaryCode = campaign.Id.ToString(),
                Campaign = campaign,
                Title = string.Format(Localizations.Notifications_CampaignTitle, campaign.Name),
                Description =
                    string.Format(Localizations.Notifications_CampaignDescription,campaign.Name,campaign.Scheduler.NumberOfPostsToTriggerNotification)
            };
        }
        public static Notification GetReadOnlyDestinationNotification(Account account, Destination destination)
        {
            // SecondaryCode holds the destination's Link, and neither AccountId nor Campaign is
            // set. The description template gets the destination name first and the account name
            // second.
            return new Notification
                       {
                           Code = 51,
                           SecondaryCode = destination.Link,
                           Title = Localizations.Notifications_ReadOnlyDestinationTitle,
                           Description =
                               string.Format(
                                   Localizations.Notifications_ReadOnlyDestinationDesc,
                                   destination.Name,
                                   account.Name)

                       };
        }

        public static Notification GetInvalidAccountNotification(Account account)
        {
            // SecondaryCode holds the account's UniqueName and AccountId holds its Id; both title
            // and description are formatted with the account name.
            return new Notification
            {
                Code = 52,
                SecondaryCode = account.UniqueName,
                AccountId = account.Id,
                Title = string.Format(Localizations.Notifications_InvalidAccountTitle, account.Name),
                Description =
                         string.Format(Localizations.Notifications_InvalidAccountDescription,
                         account.Name)
            };
        }
    }
}
