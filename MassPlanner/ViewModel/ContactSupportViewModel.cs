/*
 * Gathers a support request from bound properties, checks it, and sends it through the
 * IUserService resolved from IOCProvider. SendMessageCommand runs SendMessage, which checks Email,
 * Message and the time since LastSentMessageDate. It then builds a SupportMessageDTO whose Logs
 * and ErrorImageLogs are Base64 strings of what CampaignServices.GetLogs returns, or null. Every
 * outcome, success included, is shown through Navigation.DisplayErrorMessage. After a successful
 * send, the message and the image-log option are cleared and the send time is recorded, which
 * starts the one-minute wait.
 */
using System;
using GalaSoft.MvvmLight.Command;
using Common.DTO;
using MassPlanner.DTO.Services;
using System.Windows.Forms;
using System.IO;
using System.ServiceModel;
using MassPlanner.Domain;

namespace MassPlanner.ViewModel
{
    public class ContactSupportViewModel : BaseViewModel
    {
        private readonly Navigation _navigation;
        private RelayCommand _sendMessageCommand;

        public Profile Profile { get; set; }
        /// <summary>
        /// Left unset, this is DateTime.MinValue, so the first send passes the one-minute check.
        /// </summary>
        public DateTime LastSentMessageDate { get; set; }

        public ContactSupportViewModel(Navigation navigation, Profile profile)
        {
            Profile = profile;
            _navigation = navigation;
            SendLogs = true;
        }

        public string Email
        {
            // Copies Profile.Email only while the backing field is null. Assigning null makes the
            // next read fall back to the profile address again, while an empty string is kept and
            // then refused by SendMessage.
            get 
            {
                if (_email == null)
                {
                    _email = Profile.Email;
                }
                return _email; 
            }
            set { _email = value; RaisePropertyChanged(); }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged(); }
        }

        public bool SendLogs
        {
            get { return _sendLogs; }
            set { _sendLogs = value; RaisePropertyChanged(); }
        }

        public bool SendErrorImageLogs
        {
            get { return _sendErrorImageLogs; }
            set { _sendErrorImageLogs = value; RaisePropertyChanged(); }
        }

        public RelayCommand SendMessageCommand
        {
            get
            {
                return this._sendMessageCommand
                    ?? (this._sendMessageCommand = new RelayCommand(
                                          this.SendMessage));
            }
        }
        public Navigation Navigation
        {
            get { return _navigation; }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, showing a message and sending
        /// nothing.
        /// </summary>
        void SendMessage()
        {
            if (String.IsNullOrEmpty(Email))
            {
                Navigation.DisplayErrorMessage("Please enter your email address.", "MassPlanner");
                return;
            }

            if(String.IsNullOrEmpty(Message))
            {
                Navigation.DisplayErrorMessage("Please complete the message field by specifying what issues you have with MassPlanner.", "MassPlanner");
                return;
            }
            // Measured from the last successful send only. A send 30 seconds later gives 30 < 60
            // and is refused; one 61 seconds later goes through.
            if (DateTime.Now.Subtract(LastSentMessageDate).TotalSeconds < 60)
            {
                Navigation.DisplayErrorMessage("You have already sent a message within the last minute. Please wait a few seconds to send another message.", "MassPlanner");
                return;
            }
            // The wait cursor covers building the DTO, which reads and encodes log folders, and
            // the service call. A non-empty string returned by the call means the send failed.
            Navigation.CursorSetWait();
            SupportMessageDTO dto = GetSupportMessageDTO();
            IUserService userService = IOCProvider.Instance.Get<IUserService>();
            string errorMessage = userService.SendSupportMessage(dto);
            Navigation.CursorReset();
            if (!String.IsNullOrEmpty(errorMessage))
            {
                Navigation.DisplayErrorMessage("There was a failure when sending your message. Try again, if it fails please send a mail to admin@helpdesk.example. Failure reason:" + errorMessage, "MassPlanner");
            }
            else
            {
                Navigation.DisplayErrorMessage("Message sent successfully. You will be contacted soon on the email that you have specified in the form.  Thank you", "MassPlanner");
                // SendLogs keeps its value, but the error-image option must be ticked again for
                // the next request.
                Message = null;
                SendErrorImageLogs = false;
                LastSentMessageDate = DateTime.Now;
            }
        }

        private SupportMessageDTO GetSupportMessageDTO()
        {
            return new SupportMessageDTO
            {
                Email = Email,
                Message = Message,
                Logs = GetLogs(),
                ErrorImageLogs = GetErrorImageLogs()
            };
        }

        /// <summary>
        /// Returns null when the option is off, when GetLogs yields null or no bytes, or when
        /// anything throws. Exceptions are logged here rather than passed up, so the message is
        /// still sent without this attachment.
        /// </summary>
        private string GetErrorImageLogs()
        {
            try
            {
                if (!SendErrorImageLogs) return null;

                // Creates the folder if it is absent, relative to the current working directory,
                // so GetLogs is given an existing path. An existing folder is left as it is.
                Directory.CreateDirectory("errorImages");
                byte[] logs = CampaignServices.GetLogs("errorImages", 2);
                if (logs == null || logs.Length == 0) return null;

                return Convert.ToBase64String(logs);
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "GetErrorImageLogs");
            }
            return null;

        }

        /// <summary>
        /// Follows the same steps as GetErrorImageLogs, but reads the "Logs" folder and depends on
        /// SendLogs, which the constructor turns on by default.
        /// </summary>
        private string GetLogs()
        {
            try
            {
                if (!SendLogs) return null;

                Directory.CreateDirectory("Logs");
                byte[] logs = CampaignServices.GetLogs("Logs", 10);
                if (logs == null || logs.Length == 0) return null;

                return Convert.ToBase64String(logs);
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "GetErrorImageLogs");
            }
            return null;

        }

        /// <summary>
        /// Backing fields for the bound properties; each setter raises PropertyChanged through
        /// RaisePropertyChanged.
        /// </summary>
        private string _email;
        private string _message;
        private bool _sendLogs;
        private bool _sendErrorImageLogs;
    }
}
