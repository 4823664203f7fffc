// Stand-in for Syncfusion's SfTreeView (Syncfusion.SfTreeView.XForms): builds a node for each item of
// ItemsSource and, through ChildPropertyName, for its children, and shows the expanded nodes
// through ItemTemplate in a Xamarin.Forms StackLayout inside a ScrollView, each indented by its
// level. A tap on a node raises ItemTapped and expands or collapses it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using Syncfusion.TreeView.Engine;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Which nodes start expanded.
    /// </summary>
    public enum AutoExpandMode
    {
        None,
        RootNodesExpanded,
        AllNodesExpanded
    }

    /// <summary>
    /// How a tap selects nodes.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple,
        Extended
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public TreeViewNode Node { get; set; }
    }

    /// <summary>
    /// A tree of nodes shown through ItemTemplate.
    /// </summary>
    public class SfTreeView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfTreeView), null,
                propertyChanged: (b, o, n) => ((SfTreeView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        readonly StackLayout nodesLayout = new StackLayout { Spacing = 0 };
        DataTemplate itemTemplate;
        string childPropertyName;
        object selectedItem;

        public SfTreeView()
        {
            Content = new ScrollView { Content = nodesLayout };
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; BuildNodes(); }
        }

        /// <summary>
        /// The name of each item's collection of child items.
        /// </summary>
        public string ChildPropertyName
        {
            get => childPropertyName;
            set { childPropertyName = value; BuildNodes(); }
        }

        public AutoExpandMode AutoExpandMode { get; set; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        /// <summary>
        /// The selected data object, shown in SelectionBackgroundColor.
        /// </summary>
        public object SelectedItem
        {
            get => selectedItem;
            set { selectedItem = value; ShowNodes(); }
        }

        /// <summary>
        /// Here ExpanderWidth only sets the indent per level (Level times this width), and no
        /// expander icon is drawn, whereas Syncfusion's control shows an expander of this width
        /// beside each node.
        /// </summary>
        public double ExpanderWidth { get; set; } = 40;

        public double ItemHeight { get; set; } = 40;

        /// <summary>
        /// FullRowSelect is stored but never read in this stub, whereas Syncfusion's control uses
        /// it to make a tap select across the whole row.
        /// </summary>
        public bool FullRowSelect { get; set; }

        public Color SelectionBackgroundColor { get; set; }

        public Color SelectionForegroundColor { get; set; }

        /// <summary>
        /// The root nodes.
        /// </summary>
        public List<TreeViewNode> Nodes { get; } = new List<TreeViewNode>();

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnItemsChanged;
            }
            if (newItems is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsChanged;
            }
            BuildNodes();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildNodes();
        }

        void BuildNodes()
        {
            Nodes.Clear();
            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    Nodes.Add(CreateNode(item, 0));
                }
            }
            ShowNodes();
        }

        TreeViewNode CreateNode(object item, int level)
        {
            var node = new TreeViewNode
            {
                Content = item,
                Level = level,
                IsExpanded = AutoExpandMode == AutoExpandMode.AllNodesExpanded || (AutoExpandMode == AutoExpandMode.RootNodesExpanded && level == 0)
            };
            var children = string.IsNullOrEmpty(childPropertyName) || item == null
                ? null
                : item.GetType().GetRuntimeProperty(childPropertyName)?.GetValue(item) as IEnumerable;
            if (children != null)
            {
                foreach (var child in children)
                {
                    node.ChildNodes.Add(CreateNode(child, level + 1));
                }
            }
            return node;
        }

        /// <summary>
        /// Realizes a view for each root node and each child of an expanded node.
        /// </summary>
        void ShowNodes()
        {
            nodesLayout.Children.Clear();
            foreach (var node in Nodes)
            {
                ShowNode(node);
            }
        }

        void ShowNode(TreeViewNode node)
        {
            var content = itemTemplate?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View ?? new Label { Text = node.Content?.ToString() };
            var row = new ContentView
            {
                Content = view,
                BindingContext = node.Content,
                HeightRequest = ItemHeight,
                Padding = new Thickness(node.Level * ExpanderWidth, 0, 0, 0)
            };
            if (SelectionMode != SelectionMode.None && node.Content != null && node.Content == selectedItem)
            {
                row.BackgroundColor = SelectionBackgroundColor;
            }
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnNodeTapped(node);
            row.GestureRecognizers.Add(tap);
            nodesLayout.Children.Add(row);
            if (node.IsExpanded)
            {
                foreach (var child in node.ChildNodes)
                {
                    ShowNode(child);
                }
            }
        }

        void OnNodeTapped(TreeViewNode node)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { Node = node });
            if (SelectionMode != SelectionMode.None)
            {
                // Every mode but None keeps just one selected item, and a second tap never clears
                // it, so Multiple, Extended and SingleDeselect act as Single in this stub, unlike
                // Syncfusion's control, which keeps several selections or deselects on a second
                // tap in those modes.
                selectedItem = node.Content;
            }
            if (node.HasChildNodes)
            {
                node.IsExpanded = !node.IsExpanded;
            }
            ShowNodes();
        }
    }
}
