/*
 * Lays out child elements in one horizontal row of equal cells and lets the user reorder them by
 * dragging with the left button. Each cell is 4:3 of the panel's height, with 15 units between
 * cells. A left press on a child records a click, and moving past the dead zone starts a drag: the
 * child is removed, the mouse is captured and the cursor becomes a rendered image of the child.
 * While the drag lasts, a red-bordered placeholder follows the pointer's slot and disappears when
 * the pointer leaves the panel's height. Release or lost capture puts the child where the
 * placeholder stands and raises a move, remove or add event, and ArrangeOverride slides each child
 * from its old offset to its new slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ValsaLix.PresentationElements;

namespace ValsaLix
{
    public class AnimatingStackPanel : Panel
    {
        
        /// <summary>
        /// Clicked means a left press hit a child but the pointer has not yet left the dead zone;
        /// Dragging means BeginDrag has run and the mouse is captured.
        /// </summary>
        private enum DraggingState
        {
            None,
            Clicked,
            Dragging,
        }

        /// <summary>
        /// IndexAt, ClosestGap, MeasureOverride, ArrangeOverride and OnRender all step through the
        /// row by elementWidth plus this gap, so they stay consistent only while they share it.
        /// </summary>
        private const double ElementGap = 15;
        /// <summary>
        /// Distance in device-independent units from the press point; PreviewMouseMove compares its
        /// square with the squared pointer distance.
        /// </summary>
        private const double DefaultDragDeadZone = 30;

        private DraggingState draggingState;
        /// <summary>
        /// Together with whether the placeholder is a child at drop time, this decides which event
        /// EndDrag raises and how MeasureOverride pads the width.
        /// </summary>
        private bool dragStartedInside;
        /// <summary>
        /// Read only when dragStartedInside is true; it is the child's slot before BeginDrag
        /// removed it.
        /// </summary>
        private int dragStartIndex;
        private UIElement clickedElement;
        private UIElement draggingElement;
        /// <summary>
        /// Press position in panel coordinates, the origin for the dead-zone test.
        /// </summary>
        private Point clickPos;
        /// <summary>
        /// Set by MeasureOverride from the panel's ActualHeight; ArrangeOverride, IndexAt,
        /// ClosestGap and OnRender use the values from the last measure pass.
        /// </summary>
        private double elementHeight;
        private double elementWidth;

        /// <summary>
        /// Gap index drawn as a bar by OnRender; null draws nothing.
        /// </summary>
        private int? gapHighlight;

        public double DragDeadZone { get; private set; }
        private readonly TimeSpan AnimationLength = TimeSpan.FromMilliseconds(200);

        public event EventHandler<PanelDragEventArgs> DropItemAdded;
        public event EventHandler<PanelDragEventArgs> DropItemMoved;
        public event EventHandler<PanelDragEventArgs> DropItemRemoved;

        /// <summary>
        /// One extra empty cell after the last child, giving the dragged item room to drop at the
        /// end.
        /// </summary>
        public double EndPadding { get { return elementWidth; } }

        static AnimatingStackPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatingStackPanel),
                new FrameworkPropertyMetadata(typeof(AnimatingStackPanel)));
        }

        /// <summary>
        /// Stands in the dragged element's slot; it is a child only while a drag's pointer is
        /// within the panel's height.
        /// </summary>
        private Border placeholder = new Border();
        private bool draggingEnabled = true;

        public AnimatingStackPanel()
        {
            this.DragDeadZone = DefaultDragDeadZone;
            this.PreviewMouseDown += AnimatingStackPanel_PreviewMouseDown;
            this.PreviewMouseUp += AnimatingStackPanel_PreviewMouseUp;
            this.PreviewMouseMove += AnimatingStackPanel_PreviewMouseMove;
            this.LostMouseCapture += AnimatingStackPanel_LostMouseCapture;

            placeholder.BorderThickness = new Thickness(3);
            placeholder.BorderBrush = new SolidColorBrush(Colors.Red);
        }

        /// <summary>
        /// When false, presses are ignored and BeginDrag returns right after ending any running
        /// drag.
        /// </summary>
        public bool IsDraggingEnabled
        {
            get { return draggingEnabled; }
            set
            {
                if (value != draggingEnabled)
                {
                    draggingEnabled = value;
                }
            }
        }

        /// <summary>
        /// Public, so an element that is not a child can be dragged in; a running drag is ended
        /// first, raising its event.
        /// </summary>
        public void BeginDrag(UIElement element)
        {
            if (draggingState == DraggingState.Dragging)
                EndDrag();

            if (!draggingEnabled) return;
            draggingState = DraggingState.Dragging;
            // Both the flag and the index are taken before removal, so dragStartIndex is the
            // child's original slot.
            dragStartedInside = Children.Contains(element);

            
            if (dragStartedInside)
                dragStartIndex = Children.IndexOf(element);

            if (Children.Contains(element))
                Children.Remove(element);

            // Calc size off 4:3 aspect ratio
            var ratio = 4.0 / 3;
            // The cell is full height by 4:3 of it; e.g. a 90-high panel gives a 120x90
            // placeholder.
            var width = this.ActualHeight * ratio;
            var height = this.ActualHeight;
            placeholder.Width = width;
            placeholder.Height = height;

            draggingElement = element;

            // Capture
            CaptureMouse();

            // Lays out the detached element at cell size so RenderElement draws it as it looks in
            // the row, and CaptureMouse keeps move and up events coming outside the panel.
            element.Measure(new Size(width, height));
            element.Arrange(new Rect(0, 0, width, height));

            // The cursor goes on the main window so the image follows the pointer beyond this
            // panel.
            var bitmapSource = RenderElement(element, width, height);
            var cursor = CursorBuilder.FromBitmap(DrawingUtil.ToBitmap(bitmapSource));
            Application.Current.MainWindow.Cursor = cursor;
            
            // Make room for the dragged object
            this.InvalidateMeasure();
        }

        /// <summary>
        /// The state is reset before ReleaseMouseCapture, which raises LostMouseCapture and calls
        /// this again; the second call then does nothing. Outcomes: started inside with placeholder
        /// present is a move from dragStartIndex to place, inside without it a remove, outside with
        /// it an add at place, and outside without it raises no event.
        /// </summary>
        private void EndDrag()
        {
            if (draggingState == DraggingState.Dragging)
            {
                draggingState = DraggingState.None;
                // Better check it again cause this might be an exit drag
                var addToParent = Children.Contains(placeholder);
                // Stays -1 when the drop is outside the panel, where no insert happens.
                int place = -1;
                if (addToParent)
                {
                    // Get index for placeholder element
                    place = Children.IndexOf(placeholder);
                    // Remove it and put the item in that place
                    Children.Remove(placeholder);

                    // With no transform, ArrangeOverride creates a new one and starts the slide at
                    // the new slot, so the inserted child does not animate in from a stale offset.
                    draggingElement.RenderTransform = null;
                    Children.Insert(place, draggingElement);
                }

                // Reset the state
                ReleaseMouseCapture();
                // After a remove the element is no longer a child, since BeginDrag took it out.
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
                this.InvalidateMeasure();

                // Check what happened and notify listeners about it
                if (dragStartedInside & addToParent)
                {
                    // move
                    DropItemMoved?.Invoke(this, PanelDragEventArgs.CreateMove(draggingElement, dragStartIndex, place));
                }
                else if (dragStartedInside && !addToParent)
                {
                    // remove
                    DropItemRemoved?.Invoke(this, PanelDragEventArgs.CreateRemove(draggingElement, dragStartIndex));
                }
                else if (!dragStartedInside & addToParent)
                {
                    // add
                    DropItemAdded?.Invoke(this, PanelDragEventArgs.CreateAdd(draggingElement, place));
                }

                // Delete the element
                draggingElement = null;
            }
        }

        /// <summary>
        /// Fixes Width and Height to the rounded-up size, lays the element out, paints it through a
        /// VisualBrush into a DrawingVisual and renders that into a 96 DPI premultiplied bitmap.
        /// Opacity is set to 1 for the render and then put back; e.g. 133.33x100 renders as
        /// 134x100.
        /// </summary>
        private static BitmapSource RenderElement(UIElement element, double width, double height)
        {
            var dpi = 96.0;
            var intWidth = (int)Math.Ceiling(width);
            var intHeight = (int)Math.Ceiling(height);
            var oldWidth = 0.0;
            var oldHeight = 0.0;
            FrameworkElement frameworkElement = null;
            if (element is FrameworkElement)
            {
                frameworkElement = element as FrameworkElement;
                oldWidth = frameworkElement.Width;
                oldHeight = frameworkElement.Height;
                frameworkElement.Width = intWidth;
                frameworkElement.Height = intHeight;
            }

            element.UpdateLayout();
            element.Measure(new Size(intWidth, intHeight));
            element.Arrange(new Rect(0, 0, intWidth, intHeight));

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                var brush = new VisualBrush(element);
                dc.DrawRectangle(brush, null, new Rect(new Point(), new Size(intWidth, intHeight)));
            }

            var resultBitmap = new RenderTargetBitmap(intWidth, intHeight, dpi, dpi, PixelFormats.Pbgra32);
            var oldOpacity = element.Opacity;
            element.Opacity = 1.0;
            resultBitmap.Render(dv);
            element.Opacity = oldOpacity;

            if (frameworkElement != null)
            {
                // Restores the earlier Width and Height, NaN (sized by the panel) when unset.
                frameworkElement.Width = oldWidth;
                frameworkElement.Height = oldHeight;
            }

            return resultBitmap;
        }

        /// <summary>
        /// A preview handler tunnels, so it sees the press before the children. The first child
        /// whose hit test at its own coordinates succeeds becomes the clicked element, and marking
        /// the event handled keeps the press from reaching that child.
        /// </summary>
        private void AnimatingStackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (draggingEnabled && e.ChangedButton == MouseButton.Left)
            {
                clickedElement = null;
                foreach (UIElement child in Children)
                {
                    HitTestResult hit = VisualTreeHelper.HitTest(child, e.GetPosition(child));

                    if (hit != null)
                    {
                        clickedElement = child;
                        clickPos = e.GetPosition(this);
                        draggingState = DraggingState.Clicked;
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A release during a drag drops the item; a release before the dead zone was passed only
        /// cancels the click.
        /// </summary>
        private void AnimatingStackPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (draggingState == DraggingState.Dragging)
                {
                    EndDrag();
                }
                else if (draggingState == DraggingState.Clicked)
                {
                    draggingState = DraggingState.None;
                }
            }
        }

        /// <summary>
        /// A drag whose capture is taken away, e.g. by switching applications, ends where the
        /// placeholder stands, so the dragged child is not lost.
        /// </summary>
        private void AnimatingStackPanel_LostMouseCapture(object sender, MouseEventArgs e)
        {
            EndDrag();
        }

        private void AnimatingStackPanel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (draggingState == DraggingState.Clicked)
            {
                // A release outside the panel is not seen here, so a click whose button is no
                // longer held is over.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    draggingState = DraggingState.None;
                    return;
                }

                var pos = e.GetPosition(this);
                var deltaX = pos.X - clickPos.X;
                var deltaY = pos.Y - clickPos.Y;

                // Squared values avoid a square root; e.g. a move of (18, 24) gives 900, equal to
                // 30 squared, and starts the drag.
                var mouseDist = deltaX * deltaX + deltaY * deltaY;

                // If mouse moved far enough, begin drag
                if (mouseDist >= DragDeadZone * DragDeadZone)
                {
                    BeginDrag(clickedElement);
                }
            }
            else if (draggingState == DraggingState.Dragging)
            {
                Point mousePos = e.GetPosition(this);

                // Only the vertical position decides whether the pointer is in the panel; any X
                // picks a slot through IndexAt, and positions past the row pick the end.
                var yInside = (mousePos.Y >= 0 && mousePos.Y <= this.ActualHeight);
                // Get item hit by the mouse
                // If it's inside then add placeholder
                if (!yInside)
                {
                    if (Children.Contains(placeholder))
                        Children.Remove(placeholder);
                }
                else
                {
                    int index = IndexAt(mousePos);
                    int curIndex = Children.IndexOf(placeholder);

                    // The placeholder is moved only when its slot changes, so a move within one
                    // cell causes no new layout.
                    if (index != curIndex)
                    {
                        Children.Remove(placeholder);

                        if (index < 0)
                            Children.Add(placeholder);
                        else
                            Children.Insert(index, placeholder);

                        // Keeps the placeholder's border drawn above children sliding beneath it.
                        SetZIndex(placeholder, 10);
                    }
                }
            }
        }

        /// <summary>
        /// Gets index of element at given mouse position
        /// </summary>
        private int IndexAt(Point position)
        {
            // Walks the cells left to right and returns the first whose right edge is past X,
            // counting the gap toward the next cell. With 120-wide cells and a 15 gap, X = 130
            // gives 1, since cell 0 ends at 120 and cell 1 ends at 255. Past the row it returns
            // Count, less one when the placeholder is a child.
            if (Children.Count == 0)
                return 0;

            int Result = 0;
            double X = 0;
            foreach (UIElement child in Children)
            {
                if (X + elementWidth > position.X)
                    return Result;

                Result++;
                X += elementWidth;
                X += ElementGap;
            }

            Result = Children.Count;

            if (Children.Contains(placeholder))
                Result--;

            return Result;
        }

        /// <summary>
        /// Same walk as IndexAt but tested against each cell's midpoint, so it returns the gap
        /// nearest X; with 120-wide cells, X = 50 gives 0 and X = 70 gives 1.
        /// </summary>
        public int ClosestGap(Point position)
        {
            if (Children.Count == 0)
                return 0;

            int Result = 0;
            double X = 0;
            foreach (UIElement child in Children)
            {
                if (X + elementWidth / 2 > position.X)
                    return Result;

                Result++;
                X += elementWidth;
                X += ElementGap;
            }

            Result = Children.Count;

            if (Children.Contains(placeholder))
                Result--;

            return Result;
        }


        /// <summary>
        /// The cell size comes from the panel's previous ActualHeight, not availableSize, and each
        /// child adds a cell plus a gap. E.g. three children at height 90 give 3 × 135 = 405, plus
        /// 120 padding when idle, 525. During a drag the padding replaces the missing cell: an
        /// outside drag off the panel adds 120, an outside drag over it subtracts 15, an inside
        /// drag over it adds 120, and an inside drag off it adds 255, keeping the removed child's
        /// room.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size panelDesiredSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

            double width = 0;
            double height = 0;

            elementHeight = double.IsNaN(ActualHeight) ? 0 : ActualHeight;
            elementWidth = elementHeight * 4 / 3;

            foreach (UIElement child in Children)
            {
                // Measure each child
                child.Measure(new Size(elementWidth, elementHeight));
                width += elementWidth;
                height = Math.Max(height, elementHeight);
                width += ElementGap;
            }

            // Compensate for vanishing drag item
            if (draggingState != DraggingState.Dragging)
            {
                width += EndPadding;
            }
            else
            {
                // If didn't start from here (outside) and is outside
                if (!this.dragStartedInside && !Children.Contains(placeholder))
                    width += EndPadding;

                // If didn't start from here (outside) and is inside
                if (!this.dragStartedInside && Children.Contains(placeholder))
                    width -= ElementGap;
                // If started from here (inside) and is inside
                else if (this.dragStartedInside && Children.Contains(placeholder))
                    width += EndPadding;
                // If started from here (inside) and is outside
                else if (this.dragStartedInside && !Children.Contains(placeholder))
                    width += EndPadding + ElementGap + elementWidth;
            }
            // Return our size
            return new Size { Width = width, Height = height };
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Size and position children.
            if (Children == null || Children.Count == 0)
                return finalSize;

            double X = 0;
            foreach (UIElement child in Children)
            {
                // The offset from the previous arrange, read before Arrange moves the child.
                Vector offset = VisualTreeHelper.GetOffset(child);

                // A child without a TranslateTransform gets one and has its old offset set to the
                // new slot, so it starts in place.
                TranslateTransform trans = child.RenderTransform as TranslateTransform;
                if (trans == null)
                {
                    trans = new TranslateTransform();
                    child.RenderTransform = trans;
                    offset.X = X;
                }

                // Arrange with size
                child.Arrange(new Rect(X, 0, elementWidth, elementHeight));

                // Animate sliding items
                if (child != placeholder)
                {
                    // Animate the clicked child back to position
                    trans.BeginAnimation(TranslateTransform.XProperty,
                        new DoubleAnimation(offset.X + trans.X - X, 0, AnimationLength), HandoffBehavior.Compose);
                }

                X += elementWidth;
                X += ElementGap;
            }

            return finalSize;
        }

        /// <summary>
        /// Setting it redraws the panel; null hides the bar.
        /// </summary>
        public int? GapHighlight
        {
            get { return this.gapHighlight; }
            set
            {
                this.gapHighlight = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (gapHighlight.HasValue)
            {
                // Gap highlight
                var x = gapHighlight.Value;
                // E.g. gap 2 with 120-wide cells gives 135 × 2 − 7.5 = 262.5, and the 4-wide bar
                // starts at 260.5, since 4 / 2 is integer 2.
                var posX = (elementWidth + ElementGap) * x - 3.5 - 4;
                var bWidth = 4;
                Brush brush = new SolidColorBrush(Colors.WhiteSmoke);
                dc.DrawRectangle(brush, null, new Rect(posX - bWidth / 2, 0, bWidth, ActualHeight));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

    }
}
