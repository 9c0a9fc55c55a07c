// Stand-in for the gong-wpf-dragdrop library (old 0.x API): the attached properties that make an
// items control a drag source and a drop target, handing the work to an IDragSource/IDropTarget.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        private static DragInfo pendingDrag;
        private static DropTargetInsertionAdorner insertionAdorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static IDragSource GetDragHandler(UIElement target) { return (IDragSource)target.GetValue(DragHandlerProperty); }
        public static void SetDragHandler(UIElement target, IDragSource value) { target.SetValue(DragHandlerProperty, value); }
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_MouseDown;
            element.PreviewMouseMove -= DragSource_MouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_MouseUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_MouseDown;
                element.PreviewMouseMove += DragSource_MouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_MouseUp;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewDragEnter -= DropTarget_DragOver;
            element.PreviewDragOver -= DropTarget_DragOver;
            element.PreviewDragLeave -= DropTarget_DragLeave;
            element.PreviewDrop -= DropTarget_Drop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_DragOver;
                element.PreviewDragOver += DropTarget_DragOver;
                element.PreviewDragLeave += DropTarget_DragLeave;
                element.PreviewDrop += DropTarget_Drop;
            }
        }

        private static void DragSource_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ItemsControl source = sender as ItemsControl;
            pendingDrag = null;
            if (source == null)
                return;
            // only a press on an item (not on a scroll bar or empty space) can start a drag
            DependencyObject container = ItemsControl.ContainerFromElement(source, e.OriginalSource as DependencyObject);
            if (container == null)
                return;
            object item = source.ItemContainerGenerator.ItemFromContainer(container);
            pendingDrag = new DragInfo(source, item, e.GetPosition(source));
        }

        private static void DragSource_MouseMove(object sender, MouseEventArgs e)
        {
            DragInfo dragInfo = pendingDrag;
            if (dragInfo == null || dragInfo.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector moved = e.GetPosition(dragInfo.VisualSource) - dragInfo.DragStartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            pendingDrag = null;
            IDragSource handler = GetDragHandler(dragInfo.VisualSource);
            if (handler == null)
                return;
            handler.StartDrag(dragInfo);
            if (dragInfo.Data != null)
            {
                System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, new DataObject(DataFormat, dragInfo.Data), dragInfo.Effects);
            }
        }

        private static void DragSource_MouseUp(object sender, MouseButtonEventArgs e)
        {
            pendingDrag = null;
        }

        private static void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            ItemsControl target = sender as ItemsControl;
            IDropTarget handler = GetDropHandler((UIElement)sender);
            if (target == null || handler == null)
                return;

            DropInfo dropInfo = MakeDropInfo(target, e);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;

            if (dropInfo.DropTargetAdorner == DropTargetAdorners.Insert)
            {
                if (insertionAdorner == null || insertionAdorner.AdornedElement != target)
                {
                    RemoveAdorner();
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
                    if (layer == null)
                        return;
                    insertionAdorner = new DropTargetInsertionAdorner(target);
                    layer.Add(insertionAdorner);
                }
                insertionAdorner.DropInfo = dropInfo;
                insertionAdorner.InvalidateVisual();
            }
            else
            {
                RemoveAdorner();
            }
        }

        private static void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            // leaving one item for another also raises DragLeave: only leaving the control counts
            FrameworkElement target = (FrameworkElement)sender;
            Point position = e.GetPosition(target);
            if (position.X < 0 || position.Y < 0 || position.X >= target.ActualWidth || position.Y >= target.ActualHeight)
                RemoveAdorner();
        }

        private static void DropTarget_Drop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            ItemsControl target = sender as ItemsControl;
            IDropTarget handler = GetDropHandler((UIElement)sender);
            if (target == null || handler == null)
                return;

            handler.Drop(MakeDropInfo(target, e));
            e.Handled = true;
        }

        private static DropInfo MakeDropInfo(ItemsControl target, DragEventArgs e)
        {
            object data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data;

            // the item under the mouse: before it when over its first half, after it otherwise;
            // below the last item (or in an empty list) the data goes to the end
            int insertIndex = target.Items.Count;
            Point position = e.GetPosition(target);
            HitTestResult hit = VisualTreeHelper.HitTest(target, position);
            FrameworkElement container = hit == null ? null
                : ItemsControl.ContainerFromElement(target, hit.VisualHit) as FrameworkElement;
            if (container != null)
            {
                int index = target.ItemContainerGenerator.IndexFromContainer(container);
                if (index >= 0)
                {
                    Point itemPosition = e.GetPosition(container);
                    bool afterMiddle = ItemsOrientation(container) == Orientation.Vertical
                        ? itemPosition.Y > container.ActualHeight / 2
                        : itemPosition.X > container.ActualWidth / 2;
                    insertIndex = afterMiddle ? index + 1 : index;
                }
            }
            return new DropInfo(data, target, insertIndex);
        }

        /// <summary>
        /// The direction the items run in, from the panel that holds the container.
        /// </summary>
        internal static Orientation ItemsOrientation(FrameworkElement container)
        {
            DependencyObject panel = VisualTreeHelper.GetParent(container);
            if (panel is StackPanel)
                return ((StackPanel)panel).Orientation;
            if (panel is VirtualizingStackPanel)
                return ((VirtualizingStackPanel)panel).Orientation;
            if (panel is WrapPanel)
                return ((WrapPanel)panel).Orientation;
            return Orientation.Vertical;
        }

        private static void RemoveAdorner()
        {
            if (insertionAdorner == null)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(insertionAdorner.AdornedElement);
            if (layer != null)
                layer.Remove(insertionAdorner);
            insertionAdorner = null;
        }
    }

    /// <summary>
    /// Draws a line where a drop would insert the data.
    /// </summary>
    internal class DropTargetInsertionAdorner : Adorner
    {
        private static readonly Pen LinePen = new Pen(Brushes.Gray, 2);

        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public DropInfo DropInfo { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ItemsControl target = DropInfo == null ? null : DropInfo.VisualTarget;
            if (target == null || target.Items.Count == 0)
                return;

            bool atEnd = DropInfo.InsertIndex >= target.Items.Count;
            int index = atEnd ? target.Items.Count - 1 : DropInfo.InsertIndex;
            FrameworkElement container = target.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            if (container == null)
                return;

            Rect bounds = new Rect(container.TranslatePoint(new Point(), target), new Size(container.ActualWidth, container.ActualHeight));
            if (DragDrop.ItemsOrientation(container) == Orientation.Vertical)
            {
                double y = atEnd ? bounds.Bottom : bounds.Top;
                drawingContext.DrawLine(LinePen, new Point(bounds.Left, y), new Point(bounds.Right, y));
            }
            else
            {
                double x = atEnd ? bounds.Right : bounds.Left;
                drawingContext.DrawLine(LinePen, new Point(x, bounds.Top), new Point(x, bounds.Bottom));
            }
        }
    }
}
