// Stand-in for Syncfusion's SfListViewHelper (Syncfusion.SfListView.XForms): reaches the list's
// realized item views.
namespace Syncfusion.ListView.XForms.Control.Helpers
{
    public static class SfListViewHelper
    {
        /// <summary>
        /// The layout holding the list's realized views (header, group headers, items).
        /// </summary>
        public static VisualContainer GetVisualContainer(SfListView listView)
        {
            return listView.VisualContainer;
        }
    }
}
