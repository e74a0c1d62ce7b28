/*
 * Google Plus endpoint with wall, communities (groups) and dashboard (pages) URLs. Post text
 * passes through unchanged. Member counts use the first space-separated token that parses as an
 * integer after the separators are stripped.
 */
using System;

namespace MassPlanner.Domain.AccountEp
{
    [Serializable]
    public class GPlusAccountEp : IAccountEp
    {
        #region Implementation of IAccountEp

        public string LoginUrl
        {
            get
            {
                return "https://plus.google.com/";
            }
        }

        public string GroupSyncUrl
        {
            get { return "https://plus.google.com/communities"; }
        }

        public string PagesSyncUrl
        {
            get
            {
                return "https://plus.google.com/dashboard";
            }
        }

        public string WallLink
        {
            get { return "https://plus.google.com/"; }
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
                // Tokens are split on ordinary spaces only, so "1 234 members" returns 1.
                // Character 160 is removed inside a token, so two digit groups joined by it parse
                // as one number. Without any numeric token the result is 0.
                for (int i = 0; i < texts.Length; i++)
                {
                    toValidate = texts[i].Replace(".", "").Replace(",", "").Replace(" ", "").Replace(((char)160).ToString(), "");
                    if (int.TryParse(toValidate, System.Globalization.NumberStyles.Number,
                                     System.Globalization.CultureInfo.InvariantCulture, out number))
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
