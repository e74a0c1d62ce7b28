/*
 * Records one scheduled delivery of a post to a single destination and account, with state flags,
 * dates, texts, a result link and error details. Post finalizes, stops and retries these items,
 * and reads IsFinalized and IsSuccessful to build its progress counts. Only members tagged with a
 * ProtoMember number go into the protobuf contract. The account object itself is not stored, only
 * its unique name and display fields, and it is looked up again on demand.
 */
using MassPlanner.DTO.Services;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class HistoryScheduleItem : Base.PropertyNotifier
    {
        public HistoryScheduleItem()
        {

        }

        string _errorCode;
        string _errorMessage;
        bool _isFinalized;
        bool _isScheduled;
        bool _isSuccesfull;
        string _link;
        DateTime? _publishedDate;
        DateTime? _scheduledDate;
        string _text;
        string _finalText;
        string _sourceUrl;

        [ProtoMember(1)]
        public Post Post { get; set; }
        [ProtoMember(2)]
        public Destination Destination { get; set; }
        [ProtoMember(3)]
        public string AccountUniqueName { get; set; }
        /// <summary>
        /// Excluded from serialization. The first lookup result, including the null account, is
        /// cached here for the life of the instance.
        /// </summary>
        [NonSerialized]
        Account cachedAccount;
        /// <summary>
        /// Resolves the account by AccountUniqueName through the ModelStorageService from the IOC
        /// container on first read. If storage returns null, Account.NullAccount is used instead,
        /// so this property never returns null. Later reads return the cached value without asking
        /// storage again, even if AccountUniqueName changes.
        /// </summary>
        public Account Account { get
        {
            if (cachedAccount == null)
            {
                cachedAccount = DTO.Services.IOCProvider.Instance.Get<Service.ModelStorageService>().GetAccount(AccountUniqueName);
                if (cachedAccount == null)
                {
                    cachedAccount = Account.NullAccount();
                }
            }
            return cachedAccount;
        }
        }

        [ProtoMember(4)]
        public string AccountName { get; set; }
        [ProtoMember(5)]
        public string AccountPlatform { get; set; }
        [ProtoMember(6)]
        public bool IsFinalized
        {
            get
            {
                return _isFinalized;
            }
            set
            {
                _isFinalized = value;
                RaisePropertyChanged();
            }
        }
        [ProtoMember(7)]
        public bool IsScheduled
        {
            get
            {
                return _isScheduled;
            }
            set
            {
                _isScheduled = value;
                RaisePropertyChanged();
            }
        }
        [ProtoMember(8)]
        public bool IsSuccessful
        {
            get
            {
                return _isSuccesfull;
            }
            set
            {
                _isSuccesfull = value;
                RaisePropertyChanged();

            }
        }
        [ProtoMember(9)]
        public string ErrorCode
        {
            get
            {
                return _errorCode;
            }
            // Also notifies ErrorCodeText, because that text is derived from the code and has no
            // setter of its own.
            set
            {
                _errorCode = value;
                RaisePropertyChanged();
                RaisePropertyChanged("ErrorCodeText");
            }
        }

        /// <summary>
        /// A null code or the code "0" is shown as the stopped message; any other code, such as
        /// "12", is inserted into the formatted error text. RetryItem in Post clears the code to
        /// null, so a retried item shows the stopped text until a new code is set.
        /// </summary>
        public string ErrorCodeText
        {
            get
            {
                if ((ErrorCode) == null || ErrorCode.Equals("0"))
                {
                    return Properties.Localizations.HistoryItem_ErroCodeStopped;

                }
                else
                    return String.Format(Properties.Localizations.HistoryItem_ErroCodeText, ErrorCode);
            }
        }
        [ProtoMember(10)]
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged();
            }
        }
        [ProtoMember(11)]
        public DateTime? ScheduledDate
        {
            get { return _scheduledDate; }
            set
            {
                _scheduledDate = value;
                RaisePropertyChanged();
            }
        }
        [ProtoMember(12)]
        public DateTime? PublishedDate
        {
            get
            {
                return _publishedDate;
            }
            set
            {
                _publishedDate = value;
                RaisePropertyChanged();
            }
        }
        [ProtoMember(13)]
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                RaisePropertyChanged();
            }
        }
     
        [ProtoMember(14)]
        public string Link
        {
            get { return _link; }
            set
            {
                _link = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// FinalText and SourceUrl carry no ProtoMember number, so the protobuf contract leaves
        /// them out and a protobuf round trip does not restore them.
        /// </summary>
        public string FinalText
        {
            get
            {
                return _finalText;
            }
            set
            {
                _finalText = value;
                RaisePropertyChanged();
            }
        }

        public string SourceUrl
        {
            get
            {
                return _sourceUrl;
            }
            set
            {
                _sourceUrl = value;
                RaisePropertyChanged();
            }
        }



        /// <summary>
        /// Returns true only when the item is not finalized, has a scheduled date, and the local
        /// clock from CampaignServices has reached that date. For a date of 10:00, it is false at
        /// 9:59 and true from 10:00 on. An item without a date is never ready.
        /// </summary>
        public bool CanBeScheduled()
        {
            return !IsFinalized && ScheduledDate.HasValue && CampaignServices.LocalDateTime >= ScheduledDate.GetValueOrDefault();
        }
        /// <summary>
        /// Returns early when the item is already scheduled and has a date. Otherwise it sets
        /// IsScheduled and raises its notification.
        /// </summary>
        public void Schedule()
        {
            if (IsScheduled && ScheduledDate.HasValue) return;
            IsScheduled = true;
        }
    }
}
