using System;
using System.Collections.Generic;
using System.Linq;
using Common.DTO;
using MassPlanner.DTO.Facebook;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Error-code sets of browser operations and the module checks.
    /// </summary>
    public static partial class CampaignServices
    {
        #region Error codes

        /// <summary>
        /// Account-level (global) codes: the account's browser session was lost, so the account is
        /// set back to waiting for initialization and logs in again (see
        /// AccountViewModel.ProcessAccountStandardErrors). A post that fails with one of them is
        /// not at fault and is tried again.
        /// </summary>
        private static readonly int[] GlobalErrorCodes = { 3, 201, 202, 205 };

        /// <summary>
        /// Temporary codes are the ones ProcessingItem sets itself when the browser is reset, the
        /// page does not load or the script does not answer in time (1001, 1002, 1003): the account
        /// waits 30 s as "no internet connection", no error screenshot is taken, and the operation
        /// is tried again later.
        /// </summary>
        public static bool IsTemporaryErrorCode(int errorCode)
        {
            return ProcessingItem.TemporaryErrorCodes.Contains(errorCode);
        }

        /// <summary>
        /// Temporary or account-level (3, 201, 202, 205) codes: the result is not final, so a post
        /// is neither counted nor recorded and is published again later.
        /// </summary>
        public static bool IsTemporaryOrGlobalCode(int errorCode)
        {
            return IsTemporaryErrorCode(errorCode) || GlobalErrorCodes.Contains(errorCode);
        }

        /// <summary>
        /// A final error reported by the script itself: any non-zero code that is neither temporary
        /// nor account-level. A login check failing with such a code means the credentials need
        /// the user; with any other code the login is simply tried again.
        /// </summary>
        public static bool IsStandardErrorCode(int errorCode)
        {
            return errorCode != 0 && !IsTemporaryOrGlobalCode(errorCode);
        }

        #endregion

        #region Modules

        /// <summary>
        /// True when the server's module list holds a module of that name (case ignored).
        /// </summary>
        private static bool HasModule(List<Module> modules, string name)
        {
            return modules != null && modules.Any(x => x != null && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// First account extension (+8 accounts).
        /// </summary>
        public static bool HasMultiAccountExtendedModule(List<Module> modules)
        {
            return HasModule(modules, "MultiAccountExtended");
        }

        /// <summary>
        /// Second account extension (+15 accounts).
        /// </summary>
        public static bool HasExtendedAccountsV2(List<Module> modules)
        {
            return HasModule(modules, "ExtendedAccountsV2");
        }

        public static bool HasFriendsAssistantModule(List<Module> modules)
        {
            return HasModule(modules, "FriendsAssistant");
        }

        public static bool HasFlickrExtractionModule(List<Module> modules)
        {
            return HasModule(modules, "FlickrExtraction");
        }

        public static bool HasPiAutoCommentModule(List<Module> modules)
        {
            return HasModule(modules, "PiAutoComment");
        }

        public static bool HasContactMembers(List<Module> modules)
        {
            return HasModule(modules, "ContactMembers");
        }

        public static bool HasRandomActions(List<Module> modules)
        {
            return HasModule(modules, "RandomActions");
        }

        public static bool HasAutoBoards(List<Module> modules)
        {
            return HasModule(modules, "AutoBoards");
        }

        public static bool HasPostUniqueImages(List<Module> modules)
        {
            return HasModule(modules, "PostUniqueImages");
        }

        #endregion
    }
}
