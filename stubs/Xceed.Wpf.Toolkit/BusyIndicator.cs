/*
 * Stands in for the Extended WPF Toolkit's BusyIndicator (the toolkit is not served): a
 * ContentControl that lays a "busy" overlay over its content while IsBusy is true. The overlay
 * shows BusyContent, or a plain "Please wait..." text when BusyContent is not set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

        public BusyIndicator()
        {
            var root = new FrameworkElementFactory(typeof(Grid));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            root.AppendChild(content);

            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF)));
            // The overlay shows at once when IsBusy turns true; the toolkit's BusyIndicator first
            // waits DisplayAfter and adds a progress bar.
            overlay.SetBinding(UIElement.VisibilityProperty, new Binding("IsBusy")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });

            var box = new FrameworkElementFactory(typeof(Border));
            box.SetValue(Border.BackgroundProperty, Brushes.White);
            box.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            box.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            box.SetValue(Border.PaddingProperty, new Thickness(16));
            box.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            box.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            var busyContent = new FrameworkElementFactory(typeof(ContentPresenter));
            busyContent.SetBinding(ContentPresenter.ContentProperty, new Binding("BusyContent")
            {
                RelativeSource = RelativeSource.TemplatedParent
            });
            box.AppendChild(busyContent);
            overlay.AppendChild(box);
            root.AppendChild(overlay);

            // This local template outranks any Style's Template setter, unlike the toolkit's look
            // from its default style.
            Template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = root };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }
    }
}
