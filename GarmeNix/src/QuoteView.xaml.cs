/*
 * Hosts the quotes screen. The screen shows one of four list controls, picked by two flags,
 * one-click trading and advanced mode, which the constructor reads from preferences. SetListView
 * moves the work to the main thread. UpdateListView then swaps the hosted list, points the shared
 * view model's CurrentListView at it, rebinds Symbols and runs a quote search. BuildMW then
 * rebinds the items and builds the header collection: Watchlist/All entries, then symbol groups.
 * It selects the first entry and runs the search that matches it. The constructor calls
 * SetListView before BuildMW because BuildMW's steps use CurrentListView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GarmeNix.CustomControls;
using GarmeNix.ViewModels;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using GarmeNix.Views;
using Syncfusion.XForms.ComboBox;
using Syncfusion.ListView.XForms;

namespace GarmeNix
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuoteView : ContentView
	{
        /// <summary>
        /// After each rebuild in UpdateListView, only the field for the mode in use holds a
        /// control; the other three are set to null.
        /// </summary>
        private OneClickQuotesListView OneClickQuotesListView;
        private OneClickSimpleQuotesListView OneClickSimpleQuotesListView;
        private SimpleListView SimpleListView;
        private SimpleListViewAdvanceMode SimpleListViewAdvanceMode;
        /// <summary>
        /// OneClick and Advanced record the mode last applied, so a repeated call with the same
        /// pair does not rebuild the list.
        /// </summary>
        bool OneClick = true;
        bool Advanced = true;
		/// <summary>
		/// Makes the first UpdateListView call always build, even though the requested pair may
		/// equal the initial true/true values of OneClick and Advanced.
		/// </summary>
		bool isFirstTime = true;
		public bool IsFirstTimeMWOpenned = true;
		/// <summary>
		/// Set by MakeFavCollection when no displayed favorite exists; CheckListIsGrouped reads it
		/// to choose between the favorites search and the grouped search.
		/// </summary>
		public bool isWatchListEmpty = true;
        public QuoteView ()
        {
            // The view model must be the BindingContext before InitializeComponent, so XAML
            // bindings resolve against it, and before the next lines, because the QuoteViewModel
            // property reads BindingContext.
            BindingContext = VertexAppManager.Instance.QuoteViewModel;
            InitializeComponent();
            QuoteViewModel.QuotePage = this;
            VertexAppManager.Instance.QuotePage = this;      
            // Each flag is true only when the stored preference equals "true", ignoring case; a
            // missing or different value gives false.
            QuoteViewModel.IsGroupingListEnabled = (string.Equals(App.ReadPreferences("IsGroupingListEnabled"), "true", StringComparison.OrdinalIgnoreCase));
            QuoteViewModel.IsOneClickTradingEnabled = (string.Equals(App.ReadPreferences("IsOneClickTradingEnabled"), "true", StringComparison.OrdinalIgnoreCase));                
            QuoteViewModel.SwitchOneClickImageSource = QuoteViewModel.IsOneClickTradingEnabled ? "oneclickselected" : "oneclickunselected";
            QuoteViewModel.IsAdvancedModeEnabled = (string.Equals(App.ReadPreferences("IsAdvancedModeEnabled"), "true", StringComparison.OrdinalIgnoreCase));
			// Index 1 marks advanced mode and index 0 simple mode.
			ModeSegmentControl.SelectedIndex = QuoteViewModel.IsAdvancedModeEnabled ? 1 : 0;
			SetListView(QuoteViewModel.IsOneClickTradingEnabled, QuoteViewModel.IsAdvancedModeEnabled);			
			IsFirstTimeMWOpenned = false;            
		     BuildMW();
            
        }

		/// <summary>
		/// Callable from any thread; off the main thread the update is queued with
		/// BeginInvokeOnMainThread, so it has not run yet when this method returns.
		/// </summary>
		internal void SetListView(bool value, bool isAdvanced)
		{
			if (MainThread.IsMainThread)
			{
				UpdateListView(value, isAdvanced);
			}
			else
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					UpdateListView(value, isAdvanced);
				});
			}
		}


		/// <summary>
		/// For example, a first call with (false, true) builds SimpleListViewAdvanceMode. A later
		/// (false, true) call returns at once. A (true, true) call rebuilds as
		/// OneClickQuotesListView.
		/// </summary>
		private void UpdateListView(bool isOneClick, bool isAdvanced)
		{
			if (isFirstTime)
			{
				isFirstTime = false;
				OneClick = isOneClick;
				Advanced = isAdvanced;
			}
			else if (OneClick == isOneClick && Advanced == isAdvanced)
			{
				return;
			}

			OneClick = isOneClick;
			Advanced = isAdvanced;

			// The old list is removed before the new one is added, so the stack holds one list at
			// a time.
			ListViewStack.Children.Clear();
			if (isOneClick)
			{
				// One-click modes use a fixed color; the other modes take FilterBgColor from the
				// application resources.
				QuoteViewModel.OriantationColor = Color.FromHex("#20387B");
				if (!isAdvanced)
				{
					OneClickSimpleQuotesListView = new OneClickSimpleQuotesListView(QuoteViewModel);
					SimpleListView = null;
					SimpleListViewAdvanceMode = null;
					OneClickQuotesListView = null;

					QuoteViewModel.CurrentListView = OneClickSimpleQuotesListView.OneClickTradingQuoteList;

					ListViewStack.Children.Add(OneClickSimpleQuotesListView);
					OneClickSimpleQuotesListView.Margin = 0;
					OneClickSimpleQuotesListView.VerticalOptions = LayoutOptions.FillAndExpand;
					OneClickSimpleQuotesListView.OneClickTradingQuoteList.VerticalOptions = LayoutOptions.FillAndExpand;
				}
				else
				{
					OneClickQuotesListView = new OneClickQuotesListView(QuoteViewModel);
					SimpleListView = null;
					SimpleListViewAdvanceMode = null;
					OneClickSimpleQuotesListView = null;

					QuoteViewModel.CurrentListView = OneClickQuotesListView.OneClickTradingQuoteList;

					ListViewStack.Children.Add(OneClickQuotesListView);
					OneClickQuotesListView.Margin = 0;
					OneClickQuotesListView.VerticalOptions = LayoutOptions.FillAndExpand;
					OneClickQuotesListView.OneClickTradingQuoteList.VerticalOptions = LayoutOptions.FillAndExpand;
				}				
			}
			else
			{
                QuoteViewModel.OriantationColor = (Color)Application.Current.Resources["FilterBgColor"];
                if (!isAdvanced)
                {
                    SimpleListView = new SimpleListView(QuoteViewModel);
                    OneClickQuotesListView = null;
                    OneClickSimpleQuotesListView = null;
                    SimpleListViewAdvanceMode = null;

                    QuoteViewModel.CurrentListView = SimpleListView.QuoteList;

                    ListViewStack.Children.Add(SimpleListView);
                    SimpleListView.Margin = 0;
                    SimpleListView.VerticalOptions = LayoutOptions.FillAndExpand;
                    SimpleListView.QuoteList.VerticalOptions = LayoutOptions.FillAndExpand;
                }
                else
                {
                    SimpleListViewAdvanceMode = new SimpleListViewAdvanceMode(QuoteViewModel);
                    OneClickQuotesListView = null;
                    SimpleListView = null;
                    OneClickSimpleQuotesListView = null;

                    QuoteViewModel.CurrentListView = SimpleListViewAdvanceMode.QuoteList;

                    ListViewStack.Children.Add(SimpleListViewAdvanceMode);
                    SimpleListViewAdvanceMode.Margin = 0;
                    SimpleListViewAdvanceMode.VerticalOptions = LayoutOptions.FillAndExpand;
                    SimpleListViewAdvanceMode.QuoteList.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }
			// Every freshly built list gets the view model's Symbols as its source, is refreshed,
			// and then runs the default all-quotes search.
			QuoteViewModel.CurrentListView.ItemsSource = QuoteViewModel.Symbols;
			QuoteViewModel.CurrentListView.DataSource.Refresh();			
			QuoteViewModel.ExecuteQuoteSearch();
        }

		/// <summary>
		/// Returns null if BindingContext is not a QuoteViewModel.
		/// </summary>
		public QuoteViewModel QuoteViewModel
        {
            get { return this.BindingContext as QuoteViewModel; }
        }
        #region Quote Page Methods         

		/// <summary>
		/// Exposes the segmentedControl element declared in XAML.
		/// </summary>
		public Syncfusion.XForms.Buttons.SfSegmentedControl ModeSegmentControl
		{
			get
			{
				return segmentedControl;
			}
		}
       
		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {         
        }   

        private void CustomizeMW(object sender, EventArgs e)
        {
			try
			{
				// Exceptions raised while the push is being started go to TrackError.
				VertexAppManager.Instance.Navigation.PushAsync(new CustomizeMWPage(QuoteViewModel));
				
			}catch (Exception ex)
			{
				VertexAppManager.Instance.TrackError(ex);
			}            
        }
        /// <summary>
        /// Clears the previously selected header, marks the tapped one, then routes by name. The
        /// localized "Watchlist" text runs the favorites search and the localized "All" text runs
        /// the full search. Any other name runs a grouped search by its GroupID.
        /// </summary>
        private void headerCollectionView_SelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            SfListView SelectionView = sender as SfListView;
            if (SelectionView != null)
            {
                var ssd = (SelectionView.ItemsSource as ObservableCollection<SymbolGroupModel>)?.FirstOrDefault(x => x.IsSelected);
                if (ssd != null)
                    ssd.IsSelected = false;
                var selectedValue = SelectionView.SelectedItem as SymbolGroupModel;
                if (selectedValue != null)
                {
                    selectedValue.IsSelected = true;
				    if (String.Equals(selectedValue.Name, LocalizationResourceManager.Current.GetValue("Watchlist"), StringComparison.OrdinalIgnoreCase))
                    {
                        QuoteViewModel.ExecuteFavQuotesSearch();
                    }
				    else if (String.Equals(selectedValue.Name, LocalizationResourceManager.Current.GetValue("All"), StringComparison.OrdinalIgnoreCase))
                    {
                        QuoteViewModel.ExecuteQuoteSearch();
                    }
                    else
                    {
                        QuoteViewModel.ExecuteGroupedQoutedSearch(selectedValue.GroupID);
                    }
                }
            }
        }        

        /// <summary>
        /// Symbols of Type 1 that are visible, used and displayed, excluding Id 1.
        /// </summary>
        public List<MWSymbol> Symbols
        {
            get
            {
                return VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values
                    .Where(symbol => (symbol.Type == 1 &&
                    symbol.IsVisible &&
                    symbol.IsUsed &&
                    symbol.IsDisplay &&
                    symbol.Id != 1)).ToList();
            }
        }

        /// <summary>
        /// Same filter as Symbols but without IsDisplay, so symbols hidden from the quote list
        /// still count for alerts.
        /// </summary>
        public List<MWSymbol> AlertsSymbols
        {
            get
            {
                return VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values
                    .Where(symbol => (symbol.Type == 1 &&
                    symbol.IsVisible &&
                      symbol.IsUsed &&
                    symbol.Id != 1)).ToList();
            }
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // With no alert-eligible symbols, shows a toast and writes the user name and account
            // to the journal instead of opening AlertPage.
            if (AlertsSymbols.Count == 0)
            {
				App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoSymbols"), true, false);
				App.SaveInJournal($"No symbols for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                return;
            }
            Application.Current.MainPage.Navigation.PushAsync(new AlertPage());
        }    

        /// <summary>
        /// The steps run in this order on the main thread. MakeFavCollection clears the header
        /// collection before RefreshGroupCollection appends groups, so the Watchlist entry stays
        /// first. IsPageLoaded stays false until CheckListIsGrouped sets it to true.
        /// </summary>
        public void BuildMW()
        {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    QuoteViewModel.IsPageLoaded = false;

                    SetListItemSources();

                    MakeFavCollection();

                    RefreshGroupCollection();

                    CheckListIsGrouped();
                    
                });
        }

        public void SetListItemSources()
        {
            if (QuoteViewModel.IsOneClickTradingEnabled)
            {
                // Goes through VertexAppManager.Instance.QuotePage, which the constructor set to
                // this view.
                VertexAppManager.Instance.QuotePage.QuoteViewModel.OneClickTradingAmount = App.ReadPreferences("OneClickTradingAmount");
            }
            QuoteViewModel.CurrentListView.ItemsSource = QuoteViewModel.Symbols;
            QuoteViewModel.CurrentListView.DataSource.Refresh();
        }

        /// <summary>
        /// The loop stops at the first symbol that is both displayed and a favorite. With grouping
        /// enabled, Watchlist (GroupID 99999) is added only if such a favorite exists, and the
        /// header is shown either way. With grouping disabled, Watchlist and All (GroupID 99998)
        /// are added only when a favorite exists; otherwise the header is hidden.
        /// </summary>
        public void MakeFavCollection()
        {
            QuoteViewModel.SymbolGroupCollection.Clear();
            isWatchListEmpty = true;
            //Check if there is any fav item exists       
            foreach (var item in QuoteViewModel.Symbols)
            {
                if (item.Value.IsDisplay && item.Value.IsFavorite)
                {
                    isWatchListEmpty = false;

                    QuoteViewModel.IsGroupingListExist = true;
                    break;
                }
            }

			if (QuoteViewModel.IsGroupingListEnabled)
            {
                if (!isWatchListEmpty)
                {
                    QuoteViewModel.SymbolGroupCollection.Add(new SymbolGroupModel
                    {
                        Name = LocalizationResourceManager.Current.GetValue("Watchlist"),
                        IsSelected = false,
                        GroupID = 99999
                    });
                }
                QuoteViewModel.IsGroupingListExist = true;
            }
            else
            {
                if (!isWatchListEmpty)
                {
                    QuoteViewModel.SymbolGroupCollection.Add(new SymbolGroupModel
                    {
						Name = LocalizationResourceManager.Current.GetValue("Watchlist"),
                        IsSelected = false,
                        GroupID = 99999
                    });

                    QuoteViewModel.SymbolGroupCollection.Add(new SymbolGroupModel
                    {
						Name = LocalizationResourceManager.Current.GetValue("All"),
                        IsSelected = false,
                        GroupID = 99998
                    });
                    QuoteViewModel.IsGroupingListExist = true;
                }
                else
                {
                    QuoteViewModel.IsGroupingListExist = false;
                }
            }
            // Header visibility always mirrors IsGroupingListExist as it stands after this method.
            QuoteViewModel.IsHeaderListExist = QuoteViewModel.IsGroupingListExist;
        }

		/// <summary>
		/// Only when grouping is enabled, appends one entry per group that has at least one symbol
		/// whose ParentId equals the group's Id. Empty groups never appear.
		/// </summary>
		public void RefreshGroupCollection()
		{
			if (QuoteViewModel.IsGroupingListEnabled)
            {
				foreach (var item in QuoteViewModel.SymbolGroups)
				{
				    if (QuoteViewModel.Symbols.Count(x => x.Value.ParentId == item.Value.Id) > 0)
				    {
				        QuoteViewModel.SymbolGroupCollection.Add(new SymbolGroupModel
				        {
				            Name = item.Value.Name,
				            IsSelected = false,
				            GroupID = item.Value.Id
				        });
				    }
				}
			}
		}
        /// <summary>
        /// Selects the first header entry. If the watchlist is empty, that entry is a group, so a
        /// grouped search runs; otherwise it is Watchlist and the favorites search runs. For
        /// example, grouping enabled, no favorites, and groups A and B with symbols gives [A, B],
        /// so A is selected and searched by its Id.
        /// </summary>
        public void CheckListIsGrouped()
        {
            QuoteViewModel.IsPageLoaded = true;
            if (QuoteViewModel.IsGroupingListExist)
            {
                var ssd = QuoteViewModel.SymbolGroupCollection?.FirstOrDefault(x => x.IsSelected);
                if (ssd != null)
                    ssd.IsSelected = false;
                if (QuoteViewModel.SymbolGroupCollection.Count > 0)
                {
                    QuoteViewModel.IsGroupingListExist = true;
                    var selectedValue = QuoteViewModel.SymbolGroupCollection[0];
                    if (selectedValue != null)
                    {
                        selectedValue.IsSelected = true;
                        if (isWatchListEmpty)
                        {
                            QuoteViewModel.ExecuteGroupedQoutedSearch(selectedValue.GroupID);
                        }
                        else
                        {
                            QuoteViewModel.ExecuteFavQuotesSearch();
                        }                        
                    }
                }
                else
                {
                    // Reached when grouping is enabled but there are no favorites and no non-empty
                    // groups. It falls back to the full list with no header selection.
                    QuoteViewModel.IsGroupingListExist = false;
                    QuoteViewModel.CurrentListView.DataSource.Refresh();
                    QuoteViewModel.ExecuteQuoteSearch();
                }
            }
            else
            {
                QuoteViewModel.ExecuteQuoteSearch();
            }
        }        

        private void SfButton_Clicked(object sender, EventArgs e)
        {
			// Toggles whether the flyout menu is shown.
			VertexAppManager.Instance.FlyoutPage1.IsPresented = !VertexAppManager.Instance.FlyoutPage1.IsPresented;
        }        

        private void informationBox_Focused(object sender, FocusEventArgs e)
        {
            // Records on the shared app manager that the info box has focus; the Unfocused handler
            // below clears the flag.
            VertexAppManager.Instance.InfoboxFocused = true;
        }

        private void informationBox_Unfocused(object sender, FocusEventArgs e)
        {
            VertexAppManager.Instance.InfoboxFocused = false;
        }

        #endregion

    }
}
