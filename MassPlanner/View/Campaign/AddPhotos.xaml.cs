/*
 * Photo picker popup that gathers image file paths into ResultFiles, the collection shown by its
 * ItemsControl. Paths come from a file dialog opened through Navigation, from files dropped on the
 * panel, or from an ExtractImageService download that reports back through Finalized. Every path
 * passes IsValidImage before it is added. The busy indicator stays up during a download until
 * Finalized, Escape or Close hides it, and the last two also flag the service as cancelled. The
 * cancel button empties the results before closing, while the add button closes and leaves them
 * for the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MassPlanner.Domain;
using MassPlanner.Domain.Base;
using MassPlanner.ViewModel;
using Image = System.Windows.Controls.Image;
using UserControl = System.Windows.Controls.UserControl;

namespace MassPlanner.View.Campaign
{
    public partial class AddPhotos : UserControl, Tools.IClose, Service.PostExtractors.IExtractImageServiceResults
    {
        private TopViewModel TopViewModel;

        public Navigation Navigation { get; set; }
        public GetImagesPopupType PopupType { get; set; }
        public bool ShowMultiPostButtons
        {
            get
            {
                // The multi-post buttons are shown only for the AddMultiplePosts popup type.
                return (this.PopupType == GetImagesPopupType.AddMultiplePosts);
            }
        }

        public AddPhotos(TopViewModel topViewModel, Navigation navigation, GetImagesPopupType popupType)
        {
            Navigation = navigation;
            this.PopupType = popupType;

            this.TopViewModel = topViewModel;
            this.InitializeComponent();
            // ItemsSource is given this instance directly, not bound, so assigning a new
            // collection to ResultFiles later would not update the list on screen.
            this.ResultFiles = new ObservableRangeCollection<ImageRes>();
            resultFilesItemsControl.ItemsSource = this.ResultFiles;

            // Visibility is computed once here; changing PopupType afterwards does not show or
            // hide the panel.
            this.specialMultiPostPanel.Visibility = ShowMultiPostButtons ? Visibility.Visible : Visibility.Collapsed;
        }

        public ObservableRangeCollection<ImageRes> ResultFiles { get; set; }

        private void UploadFromComputerClick(object sender, RoutedEventArgs e)
        {
            var files = Navigation.DisplayGetImagesFromPcPopup();
            StartBusyIndicator();

            // A null result from the dialog means nothing was chosen; the indicator is stopped
            // either way.
            if (files != null)
            {
                foreach (var file in files)
                {
                        AddImage(file);

                }
            }
            StopBusyIndicator();

        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel throws away everything collected before the popup closes.
            this.ResultFiles.Clear();
            Navigation.CloseCurrentImagesPopup();
        }

        private void AddPhotosClick(object sender, RoutedEventArgs e)
        {
            // The popup closes with ResultFiles left as they are, for the caller to read.
            Navigation.CloseCurrentImagesPopup();
        }

        private void ImagePanel_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data is an array of paths; each goes through AddImage, so anything that
                // fails the image check is skipped.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (var file in files)
                {
                    AddImage(file);
                }
            }
        }

        private void AddImage(string file)
        {
            // This is the only place items are added, so every source is filtered the same way.
            if (!DTO.Services.CampaignServices.IsValidImage(file)) return;
            ResultFiles.Add(new ImageRes() { FilePath = file });
        }

        private void UIElement_OnDragOver(object sender, DragEventArgs e)
        {
            // Only file drops show the copy cursor; any other dragged data shows that it cannot be
            // dropped.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
        }

        private void GetImagesFromUrlsClick(object sender, RoutedEventArgs e)
        {
            var input = this.urlTextBox.Text;
            if (string.IsNullOrWhiteSpace(input))
            {
                MessageBox.Show("Please enter at least one image URL");
                return;
            }
            var list = input.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var urlList = new List<string>();
            foreach (var url in list)
            {
                if (string.IsNullOrWhiteSpace(url))
                    continue;
                else
                {
                    // The scheme check trims the line and ignores letter case.
                    if (!url.Trim().ToLowerInvariant().StartsWith("http://") && !url.Trim().ToLowerInvariant().StartsWith("https://"))
                    {
                        MessageBox.Show("invalid urls");
                        return;
                    }
                    urlList.Add(url.Trim());
                }
            }
            if (urlList.Count == 0)
            {
                MessageBox.Show("Please enter at least one image URL");
                return;
            }
            // The text box is cleared as soon as the download starts; the results arrive later
            // through Finalized, which also hides the indicator.
            StartBusyIndicator();
            StartDownloadOperation(urlList);
            this.urlTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Only the service from the most recent download is kept here.
        /// </summary>
        Service.ExtractImageService imagesService;
        private void StartDownloadOperation(List<string> urlList)
        {
            this.imagesService = new Service.ExtractImageService();
            // This control is passed in as the receiver of the results, through its
            // IExtractImageServiceResults implementation.
            this.imagesService.StartExtractingImages(urlList, this);
        }

        private void StopDownloadOperation()
        {
            if (this.imagesService != null)
            {
                // Cancelling only sets a flag on the service; nothing here waits for the download
                // to stop.
                this.imagesService.IsCancelled = true;
            }
        }
        public void StartBusyIndicator()
        {
            this.busyIndicator.Visibility = Visibility.Visible;
            this.busyIndicator.IsBusy = true;
        }

        public void StopBusyIndicator()
        {
            this.busyIndicator.Visibility = Visibility.Collapsed;
            this.busyIndicator.IsBusy = false;
        }

        private void AddPhotos_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape hides the indicator and flags the running download as cancelled, but
                // keeps the images already collected.
                this.StopBusyIndicator();
                this.StopDownloadOperation();
            }
        }

        public void Close()
        {
            // Close resets the popup completely: it empties the results, hides the indicator and
            // cancels any download.
            this.ResultFiles.Clear();
            this.StopBusyIndicator();
            this.StopDownloadOperation();
        }

        public void Finalized(IEnumerable<string> imagePathList)
        {
            // The results are moved onto the UI thread before ResultFiles is changed, because that
            // collection backs the on-screen list.
            DTO.Services.CampaignServices.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        foreach (var item in imagePathList)
                        {
                            this.AddImage(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error is logged instead of thrown, so the indicator below is still
                        // hidden.
                        DTO.Services.CampaignServices.LogException(ex, "Finalized");
                    }
                    this.StopBusyIndicator();
                });
        }

        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the drop area opens the same file dialog; the event arguments are not used
            // by that handler.
            this.UploadFromComputerClick(sender, null);
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Each remove link's DataContext is its row's ImageRes, and that object is removed
            // from ResultFiles.
            this.ResultFiles.Remove((sender as System.Windows.Documents.Hyperlink).DataContext as ImageRes);
        }

        public class ImageRes
        {
            public string FilePath { get; set; }

            public BitmapImage Image
            {
                get
                {
                    // The bitmap is loaded again on every read of Image; nothing is cached.
                    return DTO.Services.CampaignServices.GetBitmapImage(this.FilePath);
                }
            }
        }
    }

    public partial class CampaignWhatToPublish : UserControl
    {
        public CampaignWhatToPublish()
        {
            this.InitializeComponent();
        }
    }

    public partial class CampaignOverview : UserControl
    {
        public CampaignOverview()
        {
            InitializeComponent();
        }
    }

    public partial class CampaignWhenToPublish : UserControl
    {
        public CampaignWhenToPublish()
        {
            this.InitializeComponent();
        }
    }

    public partial class CampaignEditSchedulingItemSettings : UserControl, Tools.IClose
    {
        private TopViewModel TopViewModel;

		public Navigation Navigation { get; set; }

        public CampaignEditSchedulingItemSettings(TopViewModel topViewModel, Navigation navigation)
        {
            Navigation = navigation;
            this.TopViewModel = topViewModel;
            this.InitializeComponent();
        }

        public void Close()
        {

        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The button closes this popup through Navigation.
            Navigation.CloseCurrentPopup();
           }
    }

    public partial class Back : UserControl
    {
        public Back()
        {
            this.InitializeComponent();
        }
    }
}
