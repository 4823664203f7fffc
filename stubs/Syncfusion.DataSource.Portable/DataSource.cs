// Stand-in for Syncfusion's DataSource (Syncfusion.DataSource.Portable): a view over a source
// collection that filters it with Filter, sorts it by SortDescriptors and groups it by
// GroupDescriptors, and keeps the result in DisplayItems.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Syncfusion.DataSource
{
    /// <summary>
    /// The order of a SortDescriptor.
    /// </summary>
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// Sorts by the value at PropertyName (a dotted path such as "Value.AllIndex").
    /// </summary>
    public class SortDescriptor
    {
        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }
    }

    /// <summary>
    /// Groups by the value at PropertyName (a dotted path).
    /// </summary>
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }

    /// <summary>
    /// One group: its key and the items in it, in display order. The XAML names this type in
    /// Syncfusion.DataSource; the groups that DataSource makes are its
    /// Syncfusion.DataSource.Extensions.GroupResult, the name the code uses.
    /// </summary>
    public class GroupResult
    {
        readonly List<object> items = new List<object>();

        internal GroupResult(object key)
        {
            Key = key;
        }

        public object Key { get; }

        public IEnumerable Items => items;

        public int Count => items.Count;

        internal void Add(object item)
        {
            items.Add(item);
        }
    }

    /// <summary>
    /// What the list shows: the items, or with grouping each GroupResult followed by its items.
    /// Refreshed as a whole, raising one Reset.
    /// </summary>
    public class DisplayItems : ObservableCollection<object>
    {
        internal void Reset(IEnumerable<object> newItems)
        {
            Items.Clear();
            foreach (var item in newItems)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>
    /// Filters, sorts and groups its Source. A change of the source collection or of the
    /// descriptors refreshes it; a change inside an item waits for Refresh.
    /// </summary>
    public class DataSource
    {
        object source;
        List<object> items = new List<object>();
        List<Extensions.GroupResult> groups = new List<Extensions.GroupResult>();

        public DataSource()
        {
            SortDescriptors.CollectionChanged += (sender, e) => Refresh();
            GroupDescriptors.CollectionChanged += (sender, e) => Refresh();
        }

        /// <summary>
        /// Raised after the source collection changed and the view was refreshed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler SourceCollectionChanged;

        /// <summary>
        /// The collection shown (any IEnumerable; an INotifyCollectionChanged one is followed).
        /// </summary>
        public object Source
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged oldSource)
                {
                    oldSource.CollectionChanged -= OnSourceCollectionChanged;
                }
                source = value;
                if (source is INotifyCollectionChanged newSource)
                {
                    newSource.CollectionChanged += OnSourceCollectionChanged;
                }
                Refresh();
            }
        }

        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        /// <summary>
        /// Keeps the items it returns true for; applied by RefreshFilter or Refresh.
        /// </summary>
        public Predicate<object> Filter { get; set; }

        public DisplayItems DisplayItems { get; } = new DisplayItems();

        /// <summary>
        /// The items that pass the filter, sorted, without group headers.
        /// </summary>
        public IList Items => items.AsReadOnly();

        public IList<Extensions.GroupResult> Groups => groups.AsReadOnly();

        /// <summary>
        /// The display item at the index.
        /// </summary>
        public object GetItemAt(int index)
        {
            return DisplayItems[index];
        }

        public void RefreshFilter()
        {
            Refresh();
        }

        /// <summary>
        /// Filters, sorts and groups the source again.
        /// </summary>
        public void Refresh()
        {
            IEnumerable<object> view = source is IEnumerable enumerable ? enumerable.Cast<object>().ToList() : new List<object>();
            var filter = Filter;
            if (filter != null)
            {
                view = view.Where(item => filter(item));
            }
            IOrderedEnumerable<object> sorted = null;
            foreach (var descriptor in SortDescriptors.ToList())
            {
                Func<object, object> key = item => GetValue(item, descriptor.PropertyName);
                var descending = descriptor.Direction == ListSortDirection.Descending;
                if (sorted == null)
                {
                    sorted = descending ? view.OrderByDescending(key, Comparer<object>.Default) : view.OrderBy(key, Comparer<object>.Default);
                }
                else
                {
                    sorted = descending ? sorted.ThenByDescending(key, Comparer<object>.Default) : sorted.ThenBy(key, Comparer<object>.Default);
                }
            }
            items = (sorted ?? view).ToList();

            groups = new List<Extensions.GroupResult>();
            var group = GroupDescriptors.FirstOrDefault();
            if (group == null)
            {
                DisplayItems.Reset(items);
                return;
            }
            var byKey = new Dictionary<object, Extensions.GroupResult>();
            Extensions.GroupResult nullGroup = null;
            foreach (var item in items)
            {
                var key = GetValue(item, group.PropertyName);
                Extensions.GroupResult result;
                if (key == null ? (result = nullGroup) == null : !byKey.TryGetValue(key, out result))
                {
                    result = new Extensions.GroupResult(key);
                    groups.Add(result);
                    if (key == null)
                    {
                        nullGroup = result;
                    }
                    else
                    {
                        byKey[key] = result;
                    }
                }
                result.Add(item);
            }
            var display = new List<object>();
            foreach (var result in groups)
            {
                display.Add(result);
                display.AddRange(result.Items.Cast<object>());
            }
            DisplayItems.Reset(display);
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
            SourceCollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The value at a dotted property path, or null where a step is missing.
        /// </summary>
        static object GetValue(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return item;
            }
            foreach (var name in path.Split('.'))
            {
                if (item == null)
                {
                    return null;
                }
                var property = item.GetType().GetRuntimeProperty(name);
                if (property == null)
                {
                    return null;
                }
                item = property.GetValue(item);
            }
            return item;
        }
    }
}
