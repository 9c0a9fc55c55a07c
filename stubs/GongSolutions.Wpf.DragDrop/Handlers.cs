// Stand-in for the gong-wpf-dragdrop library (old 0.x API): the handler interfaces and the
// information handed to them.
using System;
using System.Windows;
using System.Windows.Controls;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        /// <summary>
        /// Called when a drag starts; the drag goes on only if Data is set.
        /// </summary>
        void StartDrag(DragInfo dragInfo);
    }

    public interface IDropTarget
    {
        /// <summary>
        /// Called while dragging over the target; Effects says what a drop would do.
        /// </summary>
        void DragOver(DropInfo dropInfo);

        void Drop(DropInfo dropInfo);
    }

    public class DragInfo
    {
        internal DragInfo(ItemsControl visualSource, object sourceItem, Point dragStartPosition)
        {
            VisualSource = visualSource;
            SourceItem = sourceItem;
            DragStartPosition = dragStartPosition;
        }

        /// <summary>
        /// What is dragged; set by the drag handler.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// The effects the drag allows; set by the drag handler.
        /// </summary>
        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// The item (from the source's Items) the drag started on.
        /// </summary>
        public object SourceItem { get; private set; }

        internal ItemsControl VisualSource { get; private set; }

        internal Point DragStartPosition { get; private set; }
    }

    public class DropInfo
    {
        internal DropInfo(object data, ItemsControl visualTarget, int insertIndex)
        {
            Data = data;
            VisualTarget = visualTarget;
            InsertIndex = insertIndex;
        }

        /// <summary>
        /// The dragged data: the drag handler's Data, or the IDataObject of a drag from elsewhere.
        /// </summary>
        public object Data { get; private set; }

        /// <summary>
        /// The feedback drawn over the target (a DropTargetAdorners value), or null for none.
        /// </summary>
        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// The position in the target's Items where the data would go.
        /// </summary>
        public int InsertIndex { get; private set; }

        internal ItemsControl VisualTarget { get; private set; }
    }

    public static class DropTargetAdorners
    {
        /// <summary>
        /// A line at the insertion point.
        /// </summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }
}
