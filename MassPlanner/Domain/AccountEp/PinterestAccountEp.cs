/*
 * Pinterest endpoint: login and board sync through the pages URL. There is no group or wall
 * destination, and member counts are always 0. Post text is trimmed to fit a length limit, and
 * empty text is replaced so something is always sent.
 */
using System;

namespace MassPlanner.Domain.AccountEp
{
    [Serializable]
    public class PinterestAccountEp : IAccountEp
    {

        #region Implementation of IAccountEp

        public string LoginUrl
        {
            get
            {
                return "https://www.pinterest.com/login/";
            }
        }

        public string GroupSyncUrl
        {
            get { return null; }
        }

        public string PagesSyncUrl
        {
            get { return "https://www.pinterest.com/me/"; }
        }

        public string WallLink
        {
            get { return null; }
        }

        public int GetGroupMemberFromText(string membersText)
        {
            return 0;
        }

        public string FilterPostText(string text, bool hasImage)
        {
            // A text of 500 or more characters becomes its first 490 plus "..", which is 492
            // characters. Null or empty text becomes a single space.
            if (text != null && text.Length >= 500)
            {
                text = text.Substring(0, 490) + "..";
            }
            if (string.IsNullOrEmpty(text))
            {
                text = " ";
            }
            return text;

        }

        #endregion
    }
}
