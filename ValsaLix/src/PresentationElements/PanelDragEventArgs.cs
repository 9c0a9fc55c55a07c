using System;
using System.Windows;

namespace ValsaLix.PresentationElements
{
    /// <summary>
    /// What a drag on an AnimatingStackPanel did with an element: added it (dropped in from
    /// outside), moved it within the panel, or removed it (dragged out).
    /// </summary>
    public class PanelDragEventArgs : EventArgs
    {
        public enum DragAction
        {
            Add,
            Move,
            Remove
        }

        public DragAction Action { get; private set; }

        public UIElement Element { get; private set; }

        /// <summary>
        /// Index the element had before the drag; -1 for an added element.
        /// </summary>
        public int FromIndex { get; private set; }

        /// <summary>
        /// Index the element was dropped at; -1 for a removed element.
        /// </summary>
        public int ToIndex { get; private set; }

        private PanelDragEventArgs(DragAction action, UIElement element, int fromIndex, int toIndex)
        {
            this.Action = action;
            this.Element = element;
            this.FromIndex = fromIndex;
            this.ToIndex = toIndex;
        }

        public static PanelDragEventArgs CreateAdd(UIElement element, int toIndex)
        {
            return new PanelDragEventArgs(DragAction.Add, element, -1, toIndex);
        }

        public static PanelDragEventArgs CreateMove(UIElement element, int fromIndex, int toIndex)
        {
            return new PanelDragEventArgs(DragAction.Move, element, fromIndex, toIndex);
        }

        public static PanelDragEventArgs CreateRemove(UIElement element, int fromIndex)
        {
            return new PanelDragEventArgs(DragAction.Remove, element, fromIndex, -1);
        }
    }
}
