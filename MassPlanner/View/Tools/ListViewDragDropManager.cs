/*
 * Lets the user reorder a ListView by drag and drop: an item dragged with the left mouse button
 * and dropped on another row is moved to that row's position in the ListView's ItemsSource, which
 * must be an ObservableCollection<T>. While dragging, a copy of the row follows the mouse at
 * DragAdornerOpacity.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MassPlanner.View.Tools
{
    /// <summary>
    /// Reorders a ListView's items by drag and drop. A left press records the start point and the
    /// row under it. Once the mouse moves past the system drag distance with the button held, the
    /// row's item is put in a DataObject keyed by T, and DoDragDrop runs while a DragAdorner copy
    /// follows the pointer. Drop finds the row under the pointer and moves the item to that row's
    /// index in the ItemsSource; if the ItemsSource is not an ObservableCollection&lt;T&gt;,
    /// nothing moves. A second manager built for the same ListView hooks no events.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        /// <summary>
        /// A ListView gets one manager only, even when its view loads again and builds another.
        /// </summary>
        private static readonly ConditionalWeakTable<ListView, object> attached = new ConditionalWeakTable<ListView, object>();

        private readonly ListView listView;
        private Point dragStartPoint;
        /// <summary>
        /// Set on each press; cleared once a drag starts, so one press starts at most one drag.
        /// </summary>
        private T draggedItem;
        private ListViewItem draggedContainer;
        private DragAdorner dragAdorner;

        public ListViewDragDropManager(ListView listView)
        {
            this.listView = listView;
            DragAdornerOpacity = 0.7;
            object marker;
            // The weak table does not keep the ListView alive. When an entry already exists, this
            // instance keeps its fields but subscribes to nothing, so its handlers never run.
            if (attached.TryGetValue(listView, out marker)) return;
            attached.Add(listView, this);

            listView.AllowDrop = true;
            listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            listView.PreviewMouseMove += ListView_PreviewMouseMove;
            listView.DragOver += ListView_DragOver;
            listView.Drop += ListView_Drop;
        }

        public double DragAdornerOpacity { get; set; }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(listView);
            draggedContainer = GetContainerAt(e.GetPosition(listView));
            // A press outside any row, or on a row whose item is not a T, leaves draggedItem null,
            // so the following moves do nothing.
            draggedItem = draggedContainer == null ? null : listView.ItemContainerGenerator.ItemFromContainer(draggedContainer) as T;
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || draggedItem == null) return;
            var diff = e.GetPosition(listView) - dragStartPoint;
            // The drag starts only once the pointer passes the threshold on either axis. For
            // example, if both thresholds were 4, a move of (3, 2) is ignored and a move of (5, 0)
            // starts the drag.
            if (System.Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            // Buttons and text boxes inside a row keep their own mouse handling.
            if (e.OriginalSource is DependencyObject && FindAncestor<System.Windows.Controls.Primitives.ButtonBase>((DependencyObject)e.OriginalSource) != null) return;
            if (e.OriginalSource is DependencyObject && FindAncestor<TextBox>((DependencyObject)e.OriginalSource) != null) return;

            var item = draggedItem;
            // Cleared before the blocking DoDragDrop, so moves after the drag ends need a fresh
            // press.
            draggedItem = null;
            var layer = AdornerLayer.GetAdornerLayer(listView);
            if (layer != null)
            {
                dragAdorner = new DragAdorner(listView, draggedContainer, DragAdornerOpacity);
                layer.Add(dragAdorner);
            }
            try
            {
                // DoDragDrop blocks until the drop or a cancel, and the finally removes the
                // adorner in either case.
                DragDrop.DoDragDrop(listView, new DataObject(typeof(T), item), DragDropEffects.Move);
            }
            finally
            {
                if (layer != null && dragAdorner != null) layer.Remove(dragAdorner);
                dragAdorner = null;
            }
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(typeof(T)) ? DragDropEffects.Move : DragDropEffects.None;
            // The copy follows the pointer only while it is over this ListView, because DragOver
            // is hooked only here.
            if (dragAdorner != null) dragAdorner.SetPosition(e.GetPosition(listView));
            e.Handled = true;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            var item = e.Data.GetData(typeof(T)) as T;
            var collection = listView.ItemsSource as ObservableCollection<T>;
            if (item == null || collection == null) return;
            e.Handled = true;
            var oldIndex = collection.IndexOf(item);
            var target = GetContainerAt(e.GetPosition(listView));
            // Dropping where no row is under the pointer moves the item to the end. For example,
            // with 5 items, dragging index 1 to empty space gives Move(1, 4).
            var newIndex = target == null
                ? collection.Count - 1
                : collection.IndexOf(listView.ItemContainerGenerator.ItemFromContainer(target) as T);
            // A target row whose item is not in the collection gives -1, so nothing moves.
            // Dropping a row on itself does nothing either.
            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex) return;
            // Move shifts the items between the two indexes. For example, dragging index 0 onto
            // index 3 leaves the dropped-on item at index 2.
            collection.Move(oldIndex, newIndex);
        }

        private ListViewItem GetContainerAt(Point point)
        {
            var hit = listView.InputHitTest(point) as DependencyObject;
            return hit == null ? null : FindAncestor<ListViewItem>(hit);
        }

        private static TAncestor FindAncestor<TAncestor>(DependencyObject current) where TAncestor : DependencyObject
        {
            while (current != null)
            {
                var found = current as TAncestor;
                if (found != null) return found;
                // Visual parents are followed for visuals and logical parents otherwise, so a hit
                // on a content element that is not a visual still reaches its row.
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Draws a see-through copy of the dragged row under the mouse.
        /// </summary>
        private class DragAdorner : Adorner
        {
            private readonly Rectangle child;
            private Point position;

            public DragAdorner(UIElement adornedElement, FrameworkElement row, double opacity)
                : base(adornedElement)
            {
                // The copy is not hit-testable, so hit tests and drops reach the rows beneath it
                // rather than the adorner.
                IsHitTestVisible = false;
                // The VisualBrush paints the live row, sized to the row's ActualWidth and
                // ActualHeight at the time the drag starts.
                child = new Rectangle
                {
                    Width = row.ActualWidth,
                    Height = row.ActualHeight,
                    Fill = new VisualBrush(row),
                    Opacity = opacity,
                    IsHitTestVisible = false
                };
                AddVisualChild(child);
            }

            public void SetPosition(Point point)
            {
                position = point;
                var layer = Parent as AdornerLayer;
                // Update makes the layer query GetDesiredTransform again, which moves the copy to
                // the new position.
                if (layer != null) layer.Update(AdornedElement);
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                child.Measure(constraint);
                return child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                child.Arrange(new Rect(child.DesiredSize));
                return finalSize;
            }

            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                var result = new GeneralTransformGroup();
                result.Children.Add(base.GetDesiredTransform(transform));
                // Puts the copy's left edge at the pointer's X and centers it vertically on the
                // pointer. For example, a 30-high row dragged to (100, 200) is drawn from (100,
                // 185).
                result.Children.Add(new TranslateTransform(position.X, position.Y - child.Height / 2));
                return result;
            }
        }
    }
}
