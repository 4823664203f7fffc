 /*
  * Lets the user pick which symbols the quote list shows, grouped under their parent group names.
  * Ticks are kept in TempIsDisplay until Save copies them to IsDisplay, writes each symbol row to
  * the SQLite database, rebuilds the quote list and pops the page. The constructor needs the XAML
  * to have set a CustomizeMWViewModel as BindingContext, because it sets that view model's page
  * reference and fills group headers and the select button text right away. Tapping a group header
  * image sets TempIsDisplay for every item in that group and then resets the header's bindings.
  */
 using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeNix.Responses;
using GarmeNix.ViewModels;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomizeMWPage : ContentPage
    {
        public QuoteViewModel QuotesViewModel;
        /// <summary>
        /// Set only when the quote list had no display items when this page was built; Save then
        /// sets the mode control to the other index and back.
        /// </summary>
        private bool RefreshList;
        public Syncfusion.DataSource.DataSource ListDataSource
        {
            get
            {
                return listView.DataSource;
            }
        }

        public SfListView ListView
        {
            get
            {
                return listView;
            }
        }


        /// <summary>
        /// Null when BindingContext is not a CustomizeMWViewModel, and the constructor dereferences
        /// it straight after InitializeComponent.
        /// </summary>
        public CustomizeMWViewModel ViewModel => BindingContext as CustomizeMWViewModel;


        public CustomizeMWPage(QuoteViewModel quotesViewModel)
        {
            InitializeComponent();

            QuotesViewModel = quotesViewModel;
            ViewModel.CustomizeMWPage = this;

            SetDefaultValues();

            if(QuotesViewModel.CurrentListView.DataSource.DisplayItems.Count == 0)
            {
                RefreshList = true;
            }
        }

        void SetDefaultValues()
        {
            var selectAll = true;


            // The loop checks every symbol against every group, and the first group whose Id
            // equals ParentId gives the header.
            foreach (MWSymbol s in ViewModel.Symbols)
            {
                foreach (KeyValuePair<long, MWSymbol> f in QuotesViewModel.SymbolGroups)
                {
                    if (s.ParentId == f.Value.Id)
                    {
                        s.GroupHeader = f.Value.Name;
                        break;
                    }
                }
            }

            // Symbols with no matching group, or whose group name is empty, go under "Others".
            foreach (MWSymbol v in ViewModel.Symbols)
            {
                if (string.IsNullOrEmpty(v.GroupHeader))
                {
                    v.GroupHeader = "Others";
                }
            }

            // Reads the global symbol buffer, not ViewModel.Symbols. One visible, used, type 1
            // symbol that is not displayed makes the button offer Select All; otherwise it offers
            // Unselect All.
            var results = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values;
            foreach (MWSymbol s in results)
            {
                if (s.IsVisible && s.IsUsed && !s.IsDisplay && s.Type == 1L)
                {
                    selectAll = false;
                    break;
                }
            }
            if(selectAll)
            {
                ViewModel.SelectUnselectText = LocalizationResourceManager.Current.GetValue("UnselectAll");
            }
            else
            {
                ViewModel.SelectUnselectText = LocalizationResourceManager.Current.GetValue("SelectAll");
            }

            // Splits the page width 5 to 3, so a width of 400 gives the search bar 250 and the
            // button 150.
            searchBar.WidthRequest = Application.Current.MainPage.Width * 5 / 8;
            btn.WidthRequest = Application.Current.MainPage.Width * 3 / 8;
        }
        async void Save_Clicked(System.Object sender, System.EventArgs e)
        {

            foreach (MWSymbol s in ViewModel.Symbols)
            {
                // Applies the staged choice, and a symbol that is not displayed also loses its
                // favorite flag.
                s.IsDisplay = s.TempIsDisplay;
                s.IsFavorite = s.IsDisplay && s.IsFavorite;
                // Finds the row by symbol name, inserts a new row if none exists, and otherwise
                // updates the row in place.
                SqliteDB.SymbolDB symbol = VertexAppManager.Instance.DBConn.SelectSymbol(s.Name);
                if (symbol == null)
                {
                    symbol = new SqliteDB.SymbolDB()
                    {
                        IsVisible = s.IsDisplay,
                        SymbolName = s.Name,
                        Index = s.AllIndex,
                        GroupingIndex = s.GroupingIndex,
                        FavIndex = s.FavoritIndex,
                        IsFavorite = s.IsFavorite,
                    };

                    VertexAppManager.Instance.DBConn.db.Insert(symbol);
                }
                else
                {
                    symbol.IsVisible = s.IsDisplay;
                    symbol.Index = s.AllIndex;
                    symbol.GroupingIndex = s.GroupingIndex;
                    symbol.FavIndex = s.FavoritIndex;
                    symbol.IsFavorite = s.IsFavorite;
                    VertexAppManager.Instance.DBConn.db.Update(symbol);
                }
            }
            // Commits once after all rows are written, before BuildMW rebuilds the quote list from
            // the saved flags.
            VertexAppManager.Instance.DBConn.db.Commit();

            VertexAppManager.Instance.QuotePage.BuildMW();


            // Setting SelectedIndex to the other index and back leaves the mode unchanged but
            // assigns the current index again.
            if(RefreshList)
            {
                if (QuotesViewModel.QuotePage.ModeSegmentControl.SelectedIndex == 0)
                {
                    QuotesViewModel.QuotePage.ModeSegmentControl.SelectedIndex = 1;
                    QuotesViewModel.QuotePage.ModeSegmentControl.SelectedIndex = 0;
                }
                else
                {
                    QuotesViewModel.QuotePage.ModeSegmentControl.SelectedIndex = 0;
                    QuotesViewModel.QuotePage.ModeSegmentControl.SelectedIndex = 1;
                }
            }


            await Navigation.PopAsync();
        }
        void HeaderGroupTapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                var img = (Image)sender;
                GroupResult group = (GroupResult)img.BindingContext;

                List<MWSymbol> items = new List<MWSymbol>(group.Items.ToList<MWSymbol>());
                // Compares the header image source with the "Intermediate" and "Selected" names to
                // pick clearing the whole group; otherwise every item in it is marked for display.
                if((FileImageSource)img.Source == "Intermediate" || (FileImageSource)img.Source == "Selected")
                {
                    foreach (MWSymbol symbol in items.ToArray())
                    {
                        symbol.TempIsDisplay = false;
                    }
                }
                else
                {
                    foreach (MWSymbol symbol in items)
                    {
                        symbol.TempIsDisplay = true;
                    }
                }



                RefreshGroupHeader(group);
            }
            catch (Exception)
            {

            }
        }
        private void RefreshGroupHeader(GroupResult group)
        {
            try
            {
                // Clears the binding of each header item bound to this group, and of its content,
                // before RefreshView redraws the list.
                foreach (var item in SfListViewHelper.GetVisualContainer(ListView).Children)
                {
                    if (item.BindingContext == group)
                    {
                        item.BindingContext = null;
                        (item as GroupHeaderItem).Content.BindingContext = null;
                    }
                }
                ListView.RefreshView();
            }
            catch (Exception)
            {

            }
        }
    }
}
