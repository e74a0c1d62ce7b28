/*
 * Facebook endpoint with wall, page and group URLs. Post text passes through unchanged. Member
 * counts are read from free text by taking the first space-separated token that parses as an
 * integer once its separators are stripped.
 */
using System;
using System.Globalization;
using ProtoBuf;

namespace MassPlanner.Domain.AccountEp
{
    [Serializable]
    [ProtoContract]
    public class FacebookAccountEp : IAccountEp
    {
        #region Implementation of IAccountEp

        public string LoginUrl
        {
            get { return "https://www.facebook.com"; }
        }

        public string GroupSyncUrl
        {
            get { return "https://www.facebook.com/bookmarks/groups"; }
        }

        public string PagesSyncUrl
        {
            get { return "https://www.facebook.com/bookmarks/pages"; }
        }

        public string WallLink
        {
            get { return "https://www.facebook.com"; }
        }

        public int GetGroupMemberFromText(string membersText)
        {
            if (string.IsNullOrWhiteSpace(membersText))
                return 0;
            int number = 0;
            var texts = membersText.Split(' ');

            string toValidate = membersText;
            if (texts.Length > 0)
            {
                // Each token loses '.', ',' and character 160 before parsing with the invariant
                // culture. "12,345 members" yields 12345. A token that overflows int fails
                // TryParse and is skipped. "1.2K members" has no parseable token and gives 0.
                for (int i = 0; i < texts.Length; i++)
                {
                    toValidate = texts[i].Replace(".", "").Replace(",", "").Replace(" ", "").Replace(((char)160).ToString(), "");

                    if (int.TryParse(toValidate, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                    {
                        return number;
                    }
                }
            }

            return 0;
        }

        public string FilterPostText(string text, bool hasImage)
        {
            return text;

        }

        #endregion
    }
}
