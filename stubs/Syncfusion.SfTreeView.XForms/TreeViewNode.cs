// Stand-in for Syncfusion's TreeViewNode (Syncfusion.SfTreeView.XForms): one node of an SfTreeView,
// holding its data object and its child nodes.
using System.Collections.Generic;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// A node: Content is the data object; ChildNodes come from its ChildPropertyName collection.
    /// </summary>
    public class TreeViewNode
    {
        public object Content { get; internal set; }

        public int Level { get; internal set; }

        public bool IsExpanded { get; set; }

        public List<TreeViewNode> ChildNodes { get; } = new List<TreeViewNode>();

        public bool HasChildNodes => ChildNodes.Count > 0;
    }
}
