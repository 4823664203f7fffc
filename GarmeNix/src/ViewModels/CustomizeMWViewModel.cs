/*
 * Lets the user stage a display choice for each symbol. Symbols is rebuilt on every read from the
 * data buffer's SymbolsBuffer, keeping entries of Type 1 that are visible and used and whose Id is
 * not 1. The constructor copies each symbol's IsDisplay into TempIsDisplay, and the select-all and
 * per-item changes work on that copy. Select-all and search act on the list and data source of
 * CustomizeMWPage, so that page must be assigned before either command runs.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GarmeNix.Responses;
using GarmeNix.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.ViewModels
{
    public class CustomizeMWViewModel : BaseViewModel
    {
        /// <summary>
        /// ExceuteSelectAll picks its mode by comparing this text with the localized SelectAll
        /// string. The text therefore has to stay one of the two localized values.
        /// </summary>
        private string _SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
        public CustomizeMWViewModel()
        {
            foreach (var item in this.Symbols)
            {
                item.TempIsDisplay = item.IsDisplay;
            }
            SearchCommand = new Command<string>((string query) => ExecuteSearch(query));
            SelectAllCommand = new Command(ExceuteSelectAll);
        }

        private bool refreshlist = false;
        public CustomizeMWPage CustomizeMWPage { get; internal set; }

        public string SelectUnselectText { get => _SelectUnselectText; set => SetProperty(ref _SelectUnselectText, value); }
        public List<MWSymbol> Symbols
        {
            get
            {
                // A new filtered list is produced on each read. Looping over Symbols several times
                // queries the buffer each time.
                return VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.Where<MWSymbol>(symbol =>
                                                            symbol.Type == 1 &&
                                                            symbol.IsVisible &&
                                                            symbol.IsUsed &&
                                                            symbol.Id != 1
                                                            ).ToList();
            }
        }
        private bool _isListEmpty = false;
        public bool IsListEmpty { get { return _isListEmpty; } set => SetProperty(ref _isListEmpty, value); }
        public ICommand SelectAllCommand { get; }

        public ICommand SearchCommand { get; }
        private void ExceuteSelectAll()
        {
            // If the label reads SelectAll, every symbol's TempIsDisplay is set to true and the
            // label switches to UnselectAll. Otherwise every flag is cleared and the label
            // switches back.
            if (SelectUnselectText == LocalizationResourceManager.Current.GetValue("SelectAll"))
            {
                SelectUnselectText = LocalizationResourceManager.Current.GetValue("UnselectAll");
                foreach (var item in this.Symbols)
                {
                    item.TempIsDisplay = true;
                }
            }
            else
            {
                SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
                foreach (var item in this.Symbols)
                {
                    item.TempIsDisplay = false;
                }
            }
            // Each header view bound to a group has its binding context and its content's binding
            // context cleared. RefreshView then redraws the list with the new flags.
            foreach (GroupResult group in CustomizeMWPage.ListDataSource.Groups)
            {
                RefreshGroupHeader(group);
            }
            CustomizeMWPage.ListView.RefreshView();
        }
        private void RefreshGroupHeader(GroupResult group)
        {
            foreach (View view in SfListViewHelper.GetVisualContainer(CustomizeMWPage.ListView).Children)
            {
                if (view.BindingContext == group)
                {
                    view.BindingContext = null;
                    ((view as GroupHeaderItem).Content as ContentView).BindingContext = null;
                }
            }
        }



        string searchText = null;
        private void ExecuteSearch(string query)
        {
            // The query is stored in a field because FilterSearch reads it there. Nothing is
            // filtered while the page's ListDataSource is null.
            searchText = query;
            if (CustomizeMWPage.ListDataSource != null)
            {
                CustomizeMWPage.ListDataSource.Filter = new Predicate<object>(FilterSearch);
                CustomizeMWPage.ListDataSource.RefreshFilter();
                // IsListEmpty is true when the refreshed filter leaves no items on display.
                this.IsListEmpty = CustomizeMWPage.ListDataSource.DisplayItems.Count == 0;
            }
        }
        private bool FilterSearch(object obj)
        {
            // An empty or null query keeps every item. Otherwise an item stays when its Name
            // contains the query in any letter case, so "usd" keeps a name containing "USD".
            if (string.IsNullOrEmpty(searchText))
            {
                return true;
            }
            var item = obj as MWSymbol;
            if (item.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Required by the abstract base class; this view model has no callback work.
        /// </summary>
        public override void OnCallBack()
        {
        }
    }
}
