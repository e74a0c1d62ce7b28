/*
 * Twitter endpoint: wall posting only, with no group or page sync. Post text is shortened to a
 * budget of 140 characters, or 117 with an image, reduced further when it contains a link.
 */
using System;

namespace MassPlanner.Domain.AccountEp
{
    [Serializable]
    public class TwitterAccountEp : IAccountEp
    {
        #region Implementation of IAccountEp

        public string LoginUrl
        {
            get { return "https://twitter.com"; }
        }

        public string GroupSyncUrl
        {
            get { return null; }
        }

        public string PagesSyncUrl
        {
            get { return null; }
        }

        public string WallLink
        {
            get { return "https://twitter.com"; }
        }

        public int GetGroupMemberFromText(string membersText)
        {
            return 0;
        }

        public string FilterPostText(string text, bool hasImage)
        {

            int max = 140;
            if (hasImage)
                max = 117;

            if (string.IsNullOrEmpty(text))
            {
                return "    ";
            }
            // The check is case-insensitive and needs a space before the scheme. A link at the
            // very start of the text does not reduce the budget.
            if (text.ToLower().Contains(" http:") ||
                    text.ToLower().Contains(" https:"))
                max -= 10;
            // The result is exactly max characters. For example, 200 characters with an image and
            // a link give 117 - 10 = 107, so 105 characters plus "..".
            if (text.Length >= max)
                text = text.Substring(0, max - 2) + "..";

            return text;
        }

        #endregion
    }
}
