// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms): the enums, event arguments
// and small types that go with SfListView.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// How an item's height is found: ItemSize (None) or the item's own content.
    /// </summary>
    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    /// <summary>
    /// What starts a drag of an item.
    /// </summary>
    [Flags]
    public enum DragStartMode
    {
        None = 0,
        OnHold = 1,
        OnDragIndicator = 2
    }

    /// <summary>
    /// The stage of a drag.
    /// </summary>
    public enum DragAction
    {
        Start,
        Dragging,
        Drop
    }

    /// <summary>
    /// What the list's scroll is doing.
    /// </summary>
    public enum ScrollState
    {
        Idle,
        Dragging,
        Fling,
        Programmatic
    }

    /// <summary>
    /// The way an item is swiped: Right (left to right) shows LeftSwipeTemplate, Left shows
    /// RightSwipeTemplate.
    /// </summary>
    public enum SwipeDirection
    {
        Left,
        Right
    }

    /// <summary>
    /// The direction the items are laid out and scrolled in.
    /// </summary>
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// How a tap selects items.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public enum ListViewCachingStrategy
    {
        RecycleTemplate,
        CreateNewTemplate
    }

    public enum ItemsSourceChangeCachingStrategy
    {
        RecycleItems,
        ResetItems,
        ReloadItems
    }

    /// <summary>
    /// The gesture that selects an item (the stand-in selects on Tap).
    /// </summary>
    public enum TouchGesture
    {
        Tap,
        DoubleTap,
        Hold
    }

    /// <summary>
    /// How a drag and drop changes the list; with UpdateSource the source collection is reordered
    /// too.
    /// </summary>
    public class DragDropController
    {
        public bool UpdateSource { get; set; }
    }

    /// <summary>
    /// The selection logic of the list (kept in SfListView).
    /// </summary>
    public class SelectionController
    {
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; set; }

        public IList<object> RemovedItems { get; set; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }

        public SwipeDirection SwipeDirection { get; set; }
    }

    public class SwipingEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }

        public SwipeDirection SwipeDirection { get; set; }
    }

    public class ResetSwipeEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }
    }

    public class ScrollStateChangedEventArgs : EventArgs
    {
        public ScrollState ScrollState { get; set; }
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public DragAction Action { get; set; }

        public object ItemData { get; set; }

        public int OldIndex { get; set; }

        public int NewIndex { get; set; }
    }

    /// <summary>
    /// The view of one item: Content is the item template's view, bound to the item.
    /// </summary>
    public class ListViewItem : ContentView
    {
        /// <summary>
        /// The item's index in DataSource.DisplayItems.
        /// </summary>
        public int ItemIndex { get; internal set; }

        internal View ItemContent { get; set; }
    }

    /// <summary>
    /// The view of a group's header: Content is the group header template's view, bound to the
    /// GroupResult.
    /// </summary>
    public class GroupHeaderItem : ListViewItem
    {
    }

    /// <summary>
    /// A handle inside an item template from which the item is dragged (the item's own drag
    /// gesture does the moving).
    /// </summary>
    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }

    /// <summary>
    /// The layout that holds the realized header, group header and item views, in display order.
    /// </summary>
    public class VisualContainer : StackLayout
    {
        internal VisualContainer()
        {
            Spacing = 0;
        }
    }
}
