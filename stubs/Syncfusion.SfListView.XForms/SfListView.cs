// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms): shows ItemsSource, filtered,
// sorted and grouped by its DataSource, through HeaderTemplate, GroupHeaderTemplate and
// ItemTemplate in a Xamarin.Forms StackLayout inside a ScrollView, held in a Grid (so that Grid's
// own settings, such as Grid.RowSpacing, can be set on the list). Each item view's Xamarin.Forms
// gesture recognizers drive the list: a tap raises ItemTapped and TapCommand and then selects; a
// swipe raises SwipeStarted and Swiping and shows the swipe template; a drag onto another item
// moves it there and raises ItemDragging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Syncfusion.DataSource;
using Xamarin.Forms;
using SfDataSource = Syncfusion.DataSource.DataSource;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// A list of items shown through templates, with selection, swiping, dragging and grouping.
    /// </summary>
    public class SfListView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).dataSource.Source = n);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));

        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default,
                propertyChanged: (b, o, n) => ((SfListView)b).UpdateSelectionColors());

        public static readonly BindableProperty FocusBorderColorProperty =
            BindableProperty.Create(nameof(FocusBorderColor), typeof(Color), typeof(SfListView), Color.Default);

        readonly ScrollView scrollView = new ScrollView();
        readonly HashSet<object> collapsedGroups = new HashSet<object>();
        SfDataSource dataSource;
        DataTemplate itemTemplate, headerTemplate, groupHeaderTemplate;
        ListViewItem swipedItem;
        ListViewItem draggedItem;

        public SfListView()
        {
            VisualContainer = new VisualContainer();
            scrollView.Content = VisualContainer;
            // Every Scrolled event is reported as ScrollState.Dragging, and Idle, Fling and
            // Programmatic are never raised. Syncfusion's SfListView reports the scroll's actual
            // state, including Idle when scrolling stops.
            scrollView.Scrolled += (sender, e) =>
                ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs { ScrollState = ScrollState.Dragging });
            Children.Add(scrollView);
            DataSource = new SfDataSource();
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>
        /// Raised with ItemTapped, for the same tap.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemClick;

        /// <summary>
        /// Raised when a tap changes the selection (not when SelectedItem is set in code).
        /// </summary>
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        public event EventHandler<SwipingEventArgs> Swiping;

        public event EventHandler<ResetSwipeEventArgs> SwipeReset;

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public event EventHandler<ItemDraggingEventArgs> ItemDragging;

        /// <summary>
        /// The source collection; handed on to DataSource.Source.
        /// </summary>
        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Run on each item tap with the ItemTappedEventArgs as its parameter.
        /// </summary>
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public Color SelectionBackgroundColor
        {
            get => (Color)GetValue(SelectionBackgroundColorProperty);
            set => SetValue(SelectionBackgroundColorProperty, value);
        }

        public Color FocusBorderColor
        {
            get => (Color)GetValue(FocusBorderColorProperty);
            set => SetValue(FocusBorderColorProperty, value);
        }

        /// <summary>
        /// Filters, sorts and groups the items; the list shows its DisplayItems.
        /// </summary>
        public SfDataSource DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource != null)
                {
                    dataSource.DisplayItems.CollectionChanged -= OnDisplayItemsChanged;
                }
                dataSource = value ?? new SfDataSource();
                dataSource.DisplayItems.CollectionChanged += OnDisplayItemsChanged;
                if (dataSource.Source != ItemsSource)
                {
                    dataSource.Source = ItemsSource;
                }
                RefreshView();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; RefreshView(); }
        }

        public DataTemplate HeaderTemplate
        {
            get => headerTemplate;
            set { headerTemplate = value; RefreshView(); }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => groupHeaderTemplate;
            set { groupHeaderTemplate = value; RefreshView(); }
        }

        /// <summary>
        /// Shown beside an item swiped to the right.
        /// </summary>
        public DataTemplate LeftSwipeTemplate { get; set; }

        /// <summary>
        /// Shown beside an item swiped to the left.
        /// </summary>
        public DataTemplate RightSwipeTemplate { get; set; }

        public DragDropController DragDropController { get; set; }

        public object SelectedItem
        {
            get => SelectedItems.LastOrDefault();
            set
            {
                SelectedItems.Clear();
                if (value != null)
                {
                    SelectedItems.Add(value);
                }
                UpdateSelectionColors();
            }
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        /// <summary>
        /// SelectionGesture is stored but never read, so selection always happens on a tap.
        /// Syncfusion's SfListView selects on the chosen gesture, such as DoubleTap or Hold.
        /// </summary>
        public TouchGesture SelectionGesture { get; set; }

        public bool AllowSwiping { get; set; }

        public bool AllowGroupExpandCollapse { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public DragStartMode DragStartMode { get; set; }

        /// <summary>
        /// The height of an item while AutoFitMode is None.
        /// </summary>
        public double ItemSize { get; set; } = 40;

        public Thickness ItemSpacing { get; set; }

        /// <summary>
        /// The width of the swipe view.
        /// </summary>
        public double SwipeOffset { get; set; } = 200;

        public double SwipeThreshold { get; set; }

        /// <summary>
        /// IsScrollBarVisible is stored but never read, so the ScrollView's scroll bar is always
        /// shown. Syncfusion's SfListView hides the scroll bar when this is false.
        /// </summary>
        public bool IsScrollBarVisible { get; set; } = true;

        /// <summary>
        /// IsStickyHeader and IsStickyGroupHeader are stored but never read, so headers scroll away
        /// with the items. Syncfusion's SfListView keeps the header or the current group header
        /// pinned at the top while scrolling.
        /// </summary>
        public bool IsStickyHeader { get; set; }

        public bool IsStickyGroupHeader { get; set; }

        public bool IsScrollingEnabled
        {
            get => scrollView.IsEnabled;
            set => scrollView.IsEnabled = value;
        }

        /// <summary>
        /// Vertical, or Horizontal (items side by side, ItemSize is then their width).
        /// </summary>
        public Orientation Orientation
        {
            get => VisualContainer.Orientation == StackOrientation.Horizontal ? Orientation.Horizontal : Orientation.Vertical;
            set
            {
                var horizontal = value == Orientation.Horizontal;
                VisualContainer.Orientation = horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
                scrollView.Orientation = horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
            }
        }

        public ListViewCachingStrategy ListViewCachingStrategy { get; set; }

        public ItemsSourceChangeCachingStrategy ItemsSourceChangeCachingStrategy { get; set; }

        internal VisualContainer VisualContainer { get; }

        /// <summary>
        /// Realizes the views again from DataSource.DisplayItems, binding each to its item.
        /// </summary>
        public void RefreshView()
        {
            if (dataSource == null)
            {
                return;
            }
            swipedItem = null;
            var children = VisualContainer.Children;
            // Each refresh rebuilds a view for every display item, with no virtualization or
            // recycling, so ListViewCachingStrategy and ItemsSourceChangeCachingStrategy have no
            // effect. Syncfusion's SfListView realizes only views in and near the viewport and
            // reuses them.
            children.Clear();
            if (headerTemplate != null)
            {
                children.Add(CreateView(headerTemplate, null, false));
            }
            var items = dataSource.DisplayItems.ToList();
            GroupResult group = null;
            for (var index = 0; index < items.Count; index++)
            {
                var data = items[index];
                if (data is GroupResult result)
                {
                    group = result;
                    children.Add(CreateGroupHeader(result, index));
                }
                else if (group == null || !collapsedGroups.Contains(group.Key ?? this))
                {
                    children.Add(CreateItem(data, index));
                }
            }
            UpdateSelectionColors();
        }

        /// <summary>
        /// Closes the swiped item's swipe view and raises SwipeReset.
        /// </summary>
        public void ResetSwipe(bool animate)
        {
            var item = swipedItem;
            if (item == null)
            {
                return;
            }
            swipedItem = null;
            // The animate argument is ignored and the item snaps back at once. Syncfusion's
            // SfListView animates the item back when animate is true.
            item.ItemContent.TranslationX = 0;
            item.Content = item.ItemContent;
            SwipeReset?.Invoke(this, new ResetSwipeEventArgs { ItemIndex = item.ItemIndex, ItemData = item.BindingContext });
        }

        void OnDisplayItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(RefreshView);
            }
            else
            {
                RefreshView();
            }
        }

        /// <summary>
        /// The template's view for the data; a template that makes a ViewCell gives the cell's view.
        /// </summary>
        View CreateView(DataTemplate template, object data, bool bind)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(data, this);
            }
            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View ?? new Label { Text = data?.ToString() };
            if (bind)
            {
                view.BindingContext = data;
            }
            return view;
        }

        GroupHeaderItem CreateGroupHeader(GroupResult group, int index)
        {
            var header = new GroupHeaderItem { ItemIndex = index, BindingContext = group };
            header.ItemContent = CreateView(groupHeaderTemplate, group, true);
            header.Content = header.ItemContent;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnGroupHeaderTapped(header);
            header.GestureRecognizers.Add(tap);
            return header;
        }

        ListViewItem CreateItem(object data, int index)
        {
            var item = new ListViewItem { ItemIndex = index, BindingContext = data, Padding = ItemSpacing };
            item.ItemContent = CreateView(itemTemplate, data, true);
            item.Content = item.ItemContent;
            if (Orientation == Orientation.Horizontal)
            {
                item.WidthRequest = ItemSize;
            }
            else if (AutoFitMode == AutoFitMode.None)
            {
                item.HeightRequest = ItemSize;
            }
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnItemTapped(item);
            item.GestureRecognizers.Add(tap);
            foreach (var direction in new[] { Xamarin.Forms.SwipeDirection.Left, Xamarin.Forms.SwipeDirection.Right })
            {
                var swipe = new SwipeGestureRecognizer { Direction = direction };
                swipe.Swiped += (sender, e) => OnItemSwiped(item, e.Direction);
                item.GestureRecognizers.Add(swipe);
            }
            var drag = new DragGestureRecognizer();
            drag.DragStarting += (sender, e) => OnDragStarting(item);
            item.GestureRecognizers.Add(drag);
            var drop = new DropGestureRecognizer();
            drop.Drop += (sender, e) => OnDrop(item);
            item.GestureRecognizers.Add(drop);
            return item;
        }

        void OnGroupHeaderTapped(GroupHeaderItem header)
        {
            RaiseTapped(header.BindingContext);
            if (AllowGroupExpandCollapse)
            {
                var key = ((GroupResult)header.BindingContext).Key ?? this;
                if (!collapsedGroups.Remove(key))
                {
                    collapsedGroups.Add(key);
                }
                RefreshView();
            }
        }

        void OnItemTapped(ListViewItem item)
        {
            ResetSwipe(false);
            var data = item.BindingContext;
            RaiseTapped(data);
            if (SelectionMode == SelectionMode.None)
            {
                return;
            }
            var added = new List<object>();
            var removed = new List<object>();
            if (SelectedItems.Contains(data))
            {
                if (SelectionMode == SelectionMode.Single)
                {
                    return;
                }
                SelectedItems.Remove(data);
                removed.Add(data);
            }
            else
            {
                if (SelectionMode != SelectionMode.Multiple)
                {
                    removed.AddRange(SelectedItems);
                    SelectedItems.Clear();
                }
                SelectedItems.Add(data);
                added.Add(data);
            }
            UpdateSelectionColors();
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = added, RemovedItems = removed });
        }

        void RaiseTapped(object data)
        {
            var args = new ItemTappedEventArgs { ItemData = data };
            ItemTapped?.Invoke(this, args);
            ItemClick?.Invoke(this, args);
            var command = TapCommand;
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }
        }

        /// <summary>
        /// A swipe to the right shows LeftSwipeTemplate at the item's left, a swipe to the left
        /// shows RightSwipeTemplate at its right; the item moves aside by SwipeOffset.
        /// </summary>
        void OnItemSwiped(ListViewItem item, Xamarin.Forms.SwipeDirection direction)
        {
            if (!AllowSwiping)
            {
                return;
            }
            ResetSwipe(false);
            var data = item.BindingContext;
            var swipeDirection = direction == Xamarin.Forms.SwipeDirection.Right ? SwipeDirection.Right : SwipeDirection.Left;
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs { ItemIndex = item.ItemIndex, ItemData = data, SwipeDirection = swipeDirection });
            Swiping?.Invoke(this, new SwipingEventArgs { ItemIndex = item.ItemIndex, ItemData = data, SwipeDirection = swipeDirection });
            var template = swipeDirection == SwipeDirection.Right ? LeftSwipeTemplate : RightSwipeTemplate;
            if (template == null)
            {
                return;
            }
            var swipeView = CreateView(template, data, true);
            swipeView.WidthRequest = SwipeOffset;
            swipeView.HorizontalOptions = swipeDirection == SwipeDirection.Right ? LayoutOptions.Start : LayoutOptions.End;
            var content = item.ItemContent;
            item.Content = null;
            content.TranslationX = swipeDirection == SwipeDirection.Right ? SwipeOffset : -SwipeOffset;
            item.Content = new Grid { Children = { swipeView, content } };
            swipedItem = item;
        }

        void OnDragStarting(ListViewItem item)
        {
            // Any DragStartMode other than None lets the platform drag gesture start a drag
            // anywhere on the item, without telling OnHold from OnDragIndicator. Syncfusion's
            // SfListView starts an OnDragIndicator drag only from a DragIndicatorView and starts
            // an OnHold drag on a long press.
            if (DragStartMode == DragStartMode.None)
            {
                return;
            }
            draggedItem = item;
            // Only the Start and Drop actions are ever raised, never Dragging. Syncfusion's
            // SfListView also raises ItemDragging with DragAction.Dragging repeatedly while the
            // item moves.
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs { Action = DragAction.Start, ItemData = item.BindingContext, OldIndex = item.ItemIndex, NewIndex = item.ItemIndex });
        }

        /// <summary>
        /// Moves the dragged item to the target's place in DisplayItems and, with
        /// DragDropController.UpdateSource, in the source collection.
        /// </summary>
        void OnDrop(ListViewItem target)
        {
            var item = draggedItem;
            draggedItem = null;
            if (item == null)
            {
                return;
            }
            var data = item.BindingContext;
            int oldIndex = item.ItemIndex, newIndex = target.ItemIndex;
            if (DragDropController?.UpdateSource == true && ItemsSource is IList source && !source.IsReadOnly && !source.IsFixedSize)
            {
                var targetIndex = source.IndexOf(target.BindingContext);
                source.Remove(data);
                source.Insert(targetIndex, data);
            }
            var display = dataSource.DisplayItems;
            if (oldIndex != newIndex && oldIndex < display.Count && newIndex < display.Count && display[oldIndex] == data)
            {
                display.Move(oldIndex, newIndex);
            }
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs { Action = DragAction.Drop, ItemData = data, OldIndex = oldIndex, NewIndex = newIndex });
        }

        void UpdateSelectionColors()
        {
            foreach (var child in VisualContainer.Children)
            {
                if (child is ListViewItem item && !(item is GroupHeaderItem))
                {
                    item.BackgroundColor = SelectedItems.Contains(item.BindingContext) ? SelectionBackgroundColor : Color.Default;
                }
            }
        }
    }
}
