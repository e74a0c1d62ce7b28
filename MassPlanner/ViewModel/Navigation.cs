/*
 * Switches the application's UI: it swaps cached screen views into the main window's content area,
 * opens modal PopupContainer dialogs, shows file pickers and message boxes, and changes the
 * cursor, window state and busy indicator. Every view is built with the shared TopViewModel. Full
 * screens are created once and reused. Most dialogs are built fresh on each call and tracked in
 * popupWindow or editImagesPopupWindow so the Close methods can shut them. A loading adorner is
 * attached to the main window before the blocking ShowDialog and removed after it returns.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MassPlanner.Domain;
using MassPlanner.DTO;
using MassPlanner.DTO.Services;
using MassPlanner.Properties;
using MassPlanner.Service.PostExtractors;
using MassPlanner.View;
using MassPlanner.View.Campaign;
using Microsoft.Win32;

namespace MassPlanner.ViewModel
{
    public class Navigation
    {
        #region Views cache

        private AccountsView accountsViewCache;
        private ToolsView toolsViewCache;
        private DashboardView dashViewCache;
        private SettingsView settingsViewCache;
        private MyAccountsView openMyAccountWindowViewCache;
        private DestinationsView destinationsViewCache;
        private CampaignsView campaignsViewCache;
        private CampaignsAddView campaignsAddViewCache;
        /// <summary>
        /// Last dialog opened by any popup method except the image picker; CloseCurrentPopup acts
        /// on whatever this holds.
        /// </summary>
        private PopupContainer popupWindow;
        /// <summary>
        /// Image picker dialog, kept apart from popupWindow so closing it through
        /// CloseCurrentImagesPopup leaves the other dialog reference untouched.
        /// </summary>
        private PopupContainer editImagesPopupWindow;

        /// <summary>
        /// The selection view is built once and wrapped in a new PopupContainer on every
        /// OpenDestinationsSelectionPopup call.
        /// </summary>
        private AdvancedSelectionView _advancedSelectionViewCache;

        private DestinationsEditView editDestinationsViewCache;
        private AcountEditView editAccountViewCache;
        private CampaignEditView editCampaignViewCache;
        #endregion

        /// <summary>
        /// Reads the static MainWindow.Instance on each access instead of storing a reference.
        /// </summary>
        public MainWindow MainWindow
        {
            get { return MainWindow.Instance; }
        }


        public TopViewModel TopViewModel { get; set; }

        /// <summary>
        /// TopViewModel is passed to every view and set as DataContext on most dialogs.
        /// </summary>
        public Navigation(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;
        }

        /// <summary>
        /// Every Open...Window method follows the same pattern: build the view on the first call,
        /// then place the cached instance in the main window's container.
        /// </summary>
        public void OpenAccountsWindow()
        {
            if (accountsViewCache == null)
            {
                accountsViewCache = new AccountsView(TopViewModel);
            }
            MainWindow.container.Content = accountsViewCache;
        }

        public void OpenToolsWindow()
        {
            if (toolsViewCache == null)
            {
                toolsViewCache = new ToolsView(TopViewModel);
            }
            MainWindow.container.Content = toolsViewCache;
        }

        public void OpenDashboardWindow()
        {
            if (dashViewCache == null)
            {
                dashViewCache = new DashboardView(TopViewModel);
            }
            MainWindow.container.Content = dashViewCache;
        }

        public void OpenSettingsWindow()
        {
            if (settingsViewCache == null)
            {
                settingsViewCache = new SettingsView(TopViewModel);
            }
            MainWindow.container.Content = settingsViewCache;
        }

        public void OpenMyAccountWindow()
        {
            if (openMyAccountWindowViewCache == null)
            {
                openMyAccountWindowViewCache = new MyAccountsView(TopViewModel);
            }
            MainWindow.container.Content = openMyAccountWindowViewCache;
        }

        public void OpenDestinationsWindow()
        {
            if (destinationsViewCache == null)
            {
                destinationsViewCache = new DestinationsView(TopViewModel);
            }
            MainWindow.container.Content = destinationsViewCache;
        }

        public void OpenCampaignsWindow()
        {
            if (campaignsViewCache == null)
                campaignsViewCache = new CampaignsView(TopViewModel);

            MainWindow.container.Content = campaignsViewCache;
        }

        // Campaign

        public void DisplayNewCampaignPopup()
        {
            // A new add view is built on every call, unlike the cached screens. ShowDialog blocks
            // until the dialog closes, so RemoveAdorner and clearing popupWindow run only
            // afterwards.
            CampaignsAddView cav = new CampaignsAddView(TopViewModel);
            popupWindow = new PopupContainer(cav);
            popupWindow.Width = 660;
            popupWindow.Height = 400;
            popupWindow.SetTitle(Localizations.Campaign_AddPopup_Title);
            popupWindow.DataContext = TopViewModel;
            popupWindow.Owner = MainWindow;
            MainWindow.Instance.AttachLoadingAdorner();
            popupWindow.ShowDialog();
            MainWindow.Instance.RemoveAdorner();
            popupWindow = null;
        }

        private static OpenFileDialog BuildFileDialog()
        {
            // The filter shows only .jpg, .png and .jpeg files; RestoreDirectory puts the working
            // directory back after the dialog closes.
            return new OpenFileDialog
                       {
                           CheckFileExists = true,
                           RestoreDirectory = true,
                           Filter = "Image files|*.jpg;*.png;*.jpeg"
                       };
        }

        private static OpenFileDialog BuildTextFileDialog()
        {
            return new OpenFileDialog
            {
                CheckFileExists = true,
                RestoreDirectory = true,
                Filter = "Text file|*.txt;"
            };
        }

        /// <summary>
        /// Returns the chosen text file path, or null when the picker is dismissed.
        /// </summary>
        public string DisplayGetMultipleTextPostsPopup()
        {
            OpenFileDialog ofd = BuildTextFileDialog();
            bool? result = ofd.ShowDialog();
            if (result.Value)
            {
                return ofd.FileName;
            }
            return null;
        }

        public void DisplayEditPostsPopup(bool editMode)
        {
            // editMode picks the title and, when true, a fixed height of 220; the post list view
            // also receives this Navigation instance.
            EditPostList epl = new EditPostList(TopViewModel, this, editMode);
            popupWindow = new PopupContainer(epl);
            if (editMode)
            {
                popupWindow.SetTitle(Localizations.Campaign_EditPostPopup_Title);
                popupWindow.Height = 220;
            }
            else
            {
                popupWindow.SetTitle(Localizations.Campaign_AddPostPopup_Title);
            }
            popupWindow.DataContext = TopViewModel;
            popupWindow.Owner = MainWindow;
            popupWindow.Width = 700;
            MainWindow.Instance.AttachLoadingAdorner();
            popupWindow.ShowDialog();
            MainWindow.Instance.RemoveAdorner();
            popupWindow = null;
        }

        public void DisplayHistoryDetailsPopup(Post post)
        {
            PostHistoryDetails phd = new PostHistoryDetails(TopViewModel, this, post);
            popupWindow = new PopupContainer(phd);
            popupWindow.SetTitle(Localizations.Campaign_PostHistoryPopup_Title);
            popupWindow.DataContext = TopViewModel;
            popupWindow.Width = 1100;
            popupWindow.Owner = MainWindow;
            // This dialog is shown without the loading adorner that the other popups attach.
            popupWindow.ShowDialog();
            popupWindow = null;
        }

        public void DisplayAdvancedSettingsPopup()
        {
            CampaignAdvancedSettings cas = new CampaignAdvancedSettings(TopViewModel, this);
            popupWindow = new PopupContainer(cas);
            popupWindow.Width = 500;
            popupWindow.Height = 350;
            popupWindow.SetTitle(Localizations.CampaignAdvancedSettingsPopup_Title);
            popupWindow.DataContext = TopViewModel;
            popupWindow.Owner = MainWindow;
            MainWindow.Instance.AttachLoadingAdorner();
            popupWindow.ShowDialog();
            MainWindow.Instance.RemoveAdorner();
        }

        public void DisplayUserLimitPopup()
        {
            UserLimit cas = new UserLimit(TopViewModel, this);
            popupWindow = new PopupContainer(cas);
            popupWindow.Width = 800;
            popupWindow.Height = 350;
            popupWindow.SetTitle(Localizations.UserLimitPopup_Title);
            popupWindow.DataContext = TopViewModel;
            popupWindow.Owner = MainWindow;
            MainWindow.Instance.AttachLoadingAdorner();
            popupWindow.ShowDialog();
            MainWindow.Instance.RemoveAdorner();
        }

        public void DisplayEditSchedulingItemPopup()
        {
            CampaignEditSchedulingItemSettings editSchedulingItemSettings = new CampaignEditSchedulingItemSettings(TopViewModel, this);
            // The posts popup may still be open beneath this one: it gets its place back afterwards.
            PopupContainer previousPopupWindow = popupWindow;
            popupWindow = new PopupContainer(editSchedulingItemSettings);
            popupWindow.Width = 800;
            popupWindow.Height = 250;
            popupWindow.SetTitle(Localizations.CampaignEditSchedulingItemPopup_Title);
            popupWindow.DataContext = TopViewModel;
            popupWindow.Owner = MainWindow;
            MainWindow.Instance.AttachLoadingAdorner();
            popupWindow.ShowDialog();
            MainWindow.Instance.RemoveAdorner();
            popupWindow = previousPopupWindow;
        }

        /// <summary>
        /// The type argument picks the title and size: AddMultipleImagesToPost keeps 700 by 700,
        /// and any other value raises the height to 750.
        /// </summary>
        public string[] DisplayGetImagesPopup(GetImagesPopupType type = GetImagesPopupType.AddMultipleImagesToPost)
        {
            AddPhotos ap = new AddPhotos(TopViewModel, this, type);
            editImagesPopupWindow = new PopupContainer(ap);
            editImagesPopupWindow.Width = 700;
            editImagesPopupWindow.Height = 700;
            if (type == GetImagesPopupType.AddMultipleImagesToPost)
            {
                editImagesPopupWindow.SetTitle(Localizations.Campaign_AddPhotoPopup_Title);
            }
            else
            {
                editImagesPopupWindow.Height = 750;
                editImagesPopupWindow.SetTitle(Localizations.Campaign_AddPhotosPopup_Title);
            }
            editImagesPopupWindow.DataContext = TopViewModel;
            editImagesPopupWindow.Owner = MainWindow;
            MainWindow.Instance.AttachLoadingAdorner();
            editImagesPopupWindow.ShowDialog();
            MainWindow.Instance.RemoveAdorner();
            // After the dialog closes, keeps only the result entries whose file still exists on
            // disk and returns their paths; if none remain, the array is empty rather than null.
            return ap.ResultFiles.Where(x => System.IO.File.Exists(x.FilePath)).Select(x => x.FilePath).ToArray();
        }

        public string[] DisplayGetImagesFromPcPopup()
        {
            OpenFileDialog ofd = BuildFileDialog();
            ofd.Multiselect = true;
            var result = ofd.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts as a selection;
            // anything else gives null. At most the first 20 entries of FileNames are returned, so
            // picking 25 files returns 20 paths.
            if (result.HasValue && result.Value)
            {
                return ofd.FileNames.Take(20).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Reuses the cached selection view. The title is Localizations.AdvancedSelection_Title
        /// formatted with the list name, the account name and the group or pages label as arguments
        /// 0, 1 and 2.
        /// </summary>
        public void OpenDestinationsSelectionPopup(string destinationName, string accountName, string pageOrGroupText)
        {
            if (_advancedSelectionViewCache == null)
            {
                _advancedSelectionViewCache = new AdvancedSelectionView(TopViewModel);
            }
            popupWindow = new PopupContainer(_advancedSelectionViewCache);
            popupWindow.SetTitle(string.Format(Localizations.AdvancedSelection_Title, destinationName, accountName, pageOrGroupText));
            popupWindow.Owner = MainWindow;
            MainWindow.Instance.AttachLoadingAdorner();
            popupWindow.ShowDialog();
            MainWindow.Instance.RemoveAdorner();
        }

        /// <summary>
        /// IsClosing is set before Close, so a call that arrives while this dialog is already
        /// closing returns at the guard instead of closing it a second time; the field is then
        /// cleared.
        /// </summary>
        public void CloseCurrentPopup()
        {
            if (popupWindow == null)
                return;
            if (popupWindow.IsClosing) return;
            popupWindow.IsClosing = true;
            popupWindow.Close();
            popupWindow = null;
        }
        /// <summary>
        /// Same guard sequence as CloseCurrentPopup, applied only to the image picker.
        /// </summary>
        public void CloseCurrentImagesPopup()
        {
            if (editImagesPopupWindow == null)
                return;
            if (editImagesPopupWindow.IsClosing) return;
            editImagesPopupWindow.IsClosing = true;
            editImagesPopupWindow.Close();
            editImagesPopupWindow = null;
        }

        /// <summary>
        /// Returns true only when the user presses Yes; the caption has a fixed default.
        /// </summary>
        public bool DisplayConfirmationMessage(string message, string caption = "MassPlanner")
        {
            var res = MessageBox.Show(message, caption, MessageBoxButton.YesNo);
            return res == MessageBoxResult.Yes;
        }

        // Destinations

        public void OpenEditDestinationWindow()
        {
            if (editDestinationsViewCache == null)
            {
                editDestinationsViewCache = new DestinationsEditView(TopViewModel);
            }
            MainWindow.container.Content = editDestinationsViewCache;
        }

        // AcountsEdit

        public void OpenEditAccountWindow()
        {
            if (editAccountViewCache == null)
            {
                editAccountViewCache = new AcountEditView(TopViewModel);
            }
            MainWindow.container.Content = editAccountViewCache;
        }

        // CampaignEdit

        public void OpenEditCampaignWindow()
        {
            if (editCampaignViewCache == null)
            {
                editCampaignViewCache = new CampaignEditView(TopViewModel);
            }
            MainWindow.container.Content = editCampaignViewCache;
        }

        /// <summary>
        /// Unlike the confirmation box, this box is owned by the main window and offers only the
        /// default button.
        /// </summary>
        public void DisplayErrorMessage(string message, string caption = "MassPlanner")
        {
            MessageBox.Show(MainWindow, message, caption);
        }

        /// <summary>
        /// Cursor changes apply to the main window only; CursorReset always sets the arrow, not
        /// whatever cursor was there before CursorSetWait.
        /// </summary>
        public void CursorSetWait()
        {
            MainWindow.Cursor = Cursors.Wait;
        }

        public void CursorReset()
        {
            MainWindow.Cursor = Cursors.Arrow;
        }

        public void MinimizeApplication()
        {
            MainWindow.Instance.WindowState = WindowState.Minimized;
        }

        public void ToggleMaximizeApplication()
        {
            MainWindow.ToggleMaximizeApplication();
        }

        /// <summary>
        /// Closes the main window itself, not the current popup.
        /// </summary>
        public void CloseApplication()
        {
            MainWindow.Instance.Close();
        }

        /// <summary>
        /// Both steps are passed to CampaignServices.CheckBeginInvokeOnUI as one delegate, so the
        /// indicator and the operation it may cancel are set together; StopBusyIndicator clears
        /// that operation the same way.
        /// </summary>
        public void StartBusyIndicator(ICancelableAsyncOperation asyncOption)
        {
            CampaignServices.CheckBeginInvokeOnUI(() =>
            {
                MainWindow.Instance.StartBusyIndicator();
                MainWindow.Instance.CancelableAsyncOperation = asyncOption;
            });
        }

        public void StopBusyIndicator()
        {
            CampaignServices.CheckBeginInvokeOnUI(() =>
            {
                MainWindow.Instance.StopBusyIndicator();
                MainWindow.Instance.CancelableAsyncOperation = null;
            });
        }
    }
}
