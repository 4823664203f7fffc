/*
 * Builds and submits a delivery order from the items in the cart (BucketList), the chosen
 * department and an optional comment. SubmitCommand runs SendDelivery, which packs the items into
 * comma-joined strings and works out a balance limit from the account summary. It then sends the
 * order against Order when the data buffer is fixing, or against Position otherwise. After
 * sending, it clears the saved cart, the symbol row's Cart text and the in-memory list, and pops
 * the page. SearchCommand filters DeliveryItems by name into SearchResults. Property changes go
 * through this class's own SetProperty and PropertyChanged event.
 */
using static GarmeNix.SqliteDB;
using GarmeNix.Responses;
using GarmeNix.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using GarmeNix.ViewModels;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;

namespace GarmeNix.ViewsModels
{
    public class CartViewModel : BaseViewModel, INotifyPropertyChanged, INotifyCollectionChanged
    {
        #region Declaration

        string query;
        /// <summary>
        /// Symbol row whose Cart text is cleared and written back after a successful submit, then
        /// reloaded by SymbolName.
        /// </summary>
        public SymbolDB DBsymbol;
        public CartPage CartPage { get; internal set; }
        public CartPage2 CartPage2 { get; internal set; }

        private OpenPosition _position;
        public OpenPosition Position
        {
            get { return _position; }
            set
            {
                SetProperty(ref _position, value);
            }
        }

        private FixedOrder _order;
        public FixedOrder Order
        {
            get { return _order; }
            set
            {
                SetProperty(ref _order, value);
            }
        }

        private string _Comment;
        public string Comment
        {
            get { return _Comment; }
            set
            {
                SetProperty(ref _Comment, value);
            }
        }

        private decimal _portfolioHoldings;
        public decimal PortfolioHoldings
        {
            get { return _portfolioHoldings; }
            set
            {
                SetProperty(ref _portfolioHoldings, value);
            }
        }

        private decimal _deliveryTotal;
        public decimal DeliveryTotal
        {
            get { return _deliveryTotal; }
            set
            {
                SetProperty(ref _deliveryTotal, value);
            }
        }

        private decimal _remaningBalance;
        public decimal RemaningBalance
        {
            get { return _remaningBalance; }
            set
            {
                SetProperty(ref _remaningBalance, value);
            }
        }

        private Departement _selectedDepartment;
        public Departement SelectedDepartment
        {
            get { return _selectedDepartment; }
            set
            {
                SetProperty(ref _selectedDepartment, value);
            }
        }

        private bool _isDepartmentSelected;
        public bool IsDepartmentSelected
        {
            get { return _isDepartmentSelected; }
            set
            {
                SetProperty(ref _isDepartmentSelected, value);
            }
        }

        /// <summary>
        /// Full list the search filters; SearchResults may hold this same instance when the search
        /// text is blank.
        /// </summary>
        private List<DeliveryItem> _deliveryItems = new List<DeliveryItem>();

        public List<DeliveryItem> DeliveryItems
        {
            get { return _deliveryItems; }
            set
            {
                SetProperty(ref _deliveryItems, value);
            }
        }

        /// <summary>
        /// Items picked for delivery; an empty list blocks submission with the EmptyCartError
        /// toast.
        /// </summary>
        private List<DeliveryItem> _bucketList = new List<DeliveryItem>();
        public List<DeliveryItem> BucketList
        {
            get { return _bucketList; }
            set
            {
                SetProperty(ref _bucketList, value);
            }
        }

        private ObservableCollection<Departement> _departments = new ObservableCollection<Departement>();
        public ObservableCollection<Departement> Departments
        {
            get { return _departments; }
            set
            {
                SetProperty(ref _departments, value);
            }
        }

        public ICommand SubmitCommand { get; private set; }

        public ICommand SearchCommand { get; private set; }
        #endregion

        #region Constructor
        public CartViewModel()
        {
            // The submit button runs SendDelivery; the search command passes the entry text
            // straight to ExecuteSearch.
            SubmitCommand = new Command(SendDelivery);
            SearchCommand = new Command<string>((query) => { ExecuteSearch(query); });
            
        }

        #endregion

        private void ExecuteSubmit()
        {
            string strQty = "";
            if (BucketList.Count > 0 && SelectedDepartment != null)
            {
                foreach(DeliveryItem itemList in BucketList)
                {
                    if (strQty != "") 
                    { 
                        strQty = strQty + ",";
                    }
                    strQty = strQty + itemList.ItemID + "," + itemList.Quantity.ToString();
                }
                decimal MaxBalance;
                if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount == true)
                {
                    MaxBalance = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
                }
                else
                {
                    MaxBalance = (VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit) - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
                }

                VertexAppManager.Instance.ClientService.NewDeliveryOrder(Position.SymbolId, 1, DeliveryTotal, Position.PosSymbol.AskWithSpread, MaxBalance, VertexAppManager.Instance.DataBuffer.LastTickTime, Position.PosSymbol.LastQuoteTime, "DeliveryFromMobileLite", "", (string)strQty, Position.Id, SelectedDepartment.ID, "", "");
                App.SavePreferences("CartPositionID", "");
                VertexAppManager.Instance.IsCartVisible = false;
                DBsymbol.Cart = "";
                BucketList = new List<DeliveryItem>();
                  VertexAppManager.Instance.DBConn.db.Update(DBsymbol);
                VertexAppManager.Instance.DBConn.db.Commit();
                DBsymbol = VertexAppManager.Instance.DBConn.SelectSymbol(this.DBsymbol.SymbolName);
                VertexAppManager.Instance.Navigation.PopAsync();
            }
            else
            {
                if (BucketList.Count <= 0)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmptyCartError"), true);
                    App.SaveInJournal($"Please add item to Cart for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
                else if (SelectedDepartment == null)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("SelectDept"), true);
                    App.SaveInJournal($"Please select department for delivery for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
                }
            }
        }

        void SendDelivery()
        {
            decimal MaxBalance;
            // strQty holds "id,qty" pairs and strLiveItem holds "id,qty,weight" triples, all
            // joined by commas; e.g. items (5, qty 2, weight 0.5) and (7, qty 1, weight 1.2) give
            // "5,2,7,1" and "5,2,0.5,7,1,1.2".
            string strQty = "";
            string strLiveItem = "";

            // Both a non-empty cart and a department are required; otherwise the else branch shows
            // one toast, checking the cart first.
            if (BucketList.Count > 0 && SelectedDepartment != null)
            {
                foreach (DeliveryItem itemList in BucketList)
                {
                    // A separator is added before every item but the first, so neither string
                    // starts or ends with a comma.
                    if (strQty != "")
                    {
                        strQty = strQty + ",";
                        strLiveItem = strLiveItem + ",";
                    }
                    strQty = strQty + itemList.ItemID + "," + itemList.Quantity.ToString();
                    strLiveItem = strLiveItem + itemList.ItemID + "," + itemList.Quantity.ToString() + "," + itemList.ItemWeight.ToString();
                }
                string PostingComment = "";
                // Without a comment the text reads "<items>--Delivery Process For
                // Department:<name>"; with one it becomes "<items>--<comment>//Delivery Process
                // For Department:<name>".
                if (string.IsNullOrEmpty(Comment))
                {
                    PostingComment = strLiveItem + "--Delivery Process For Department:" + SelectedDepartment.Name;
                }
                else
                {
                    PostingComment = strLiveItem + "--" + Comment + "//Delivery Process For Department:" + SelectedDepartment.Name;
                }
                // Margin accounts are limited by FreeMargin; others by Balance + Credit -
                // NetProfit, e.g. 1000 + 200 - 50 = 1150.
                if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount == true)
                {
                    MaxBalance = VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin;
                }
                else
                {
                    MaxBalance = (VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit) - VertexAppManager.Instance.DataBuffer.AccountSummary.NetProfit;
                }
                // While fixing, the order is tied to Order and its MainTicket, so Order must be
                // set; otherwise Position must be set and is used instead.
                if (VertexAppManager.Instance.DataBuffer.isFixing == true)
                {
                    VertexAppManager.Instance.ClientService.SendDeliveryOrder(Order.OrderSymbol.Id, 1, DeliveryTotal, Order.OrderSymbol.AskWithSpread, MaxBalance, VertexAppManager.Instance.DataBuffer.LastTickTime, Order.OrderSymbol.LastQuoteTime, "DeliveryFromMobileLite", PostingComment, (string)strQty, Order.Id , SelectedDepartment.ID, "", "", 1, Order.MainTicket);
                }
                else
                {

                    long parentPosition;
                    // A position with PosCounts above zero sends 0 as the parent; otherwise its
                    // own Id is the parent.
                    if (Position.PosCounts > 0) { parentPosition = 0; } else { parentPosition = Position.Id; }

                    VertexAppManager.Instance.ClientService.SendDeliveryOrder(Position.SymbolId, 1, DeliveryTotal, Position.PosSymbol.AskWithSpread, MaxBalance, VertexAppManager.Instance.DataBuffer.LastTickTime, Position.PosSymbol.LastQuoteTime, "DeliveryFromMobileLite", PostingComment, (string)strQty, Position.Id, SelectedDepartment.ID, "", "", 0, parentPosition);
                }
                // After sending, the stored cart position key is blanked and the cart is hidden,
                // so the cart does not reopen for this position.
                App.SavePreferences("CartPositionID", "");
                VertexAppManager.Instance.IsCartVisible = false;
                if (DBsymbol != null)
                {
                    DBsymbol.Cart = "";
                }
                // Assigning a new list rather than clearing the old one makes SetProperty see a
                // different reference and raise PropertyChanged.
                BucketList = new List<DeliveryItem>();
                VertexAppManager.Instance.DBConn.db.Update(DBsymbol);
                VertexAppManager.Instance.DBConn.db.Commit();
                if (DBsymbol != null)
                {
                    // Re-reading the row keeps DBsymbol in step with what was just committed.
                    DBsymbol = VertexAppManager.Instance.DBConn.SelectSymbol(this.DBsymbol.SymbolName);
                }
                VertexAppManager.Instance.Navigation.PopAsync();
            }
            else
            {
                if (BucketList.Count <= 0)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("EmptyCartError"), true);
                }
                else if (SelectedDepartment == null)
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("SelectDept"), true);
                }
            }

        }

        #region Filtering
        private List<DeliveryItem> searchResults;
        public List<DeliveryItem> SearchResults
        {
            get { return searchResults; }
            set
            {
                SetProperty(ref searchResults, value);
            }
        }

        /// <summary>
        /// A null or whitespace-only text shows the whole list; any other text keeps items whose
        /// ItemName contains it, ignoring case through ToUpper, e.g. "sh" matches "Shirt". Any
        /// exception, such as a null ItemName, leaves SearchResults null.
        /// </summary>
        void ExecuteSearch(string SearchText)
        {
            try
            {
                if (SearchText == null)
                {
                    SearchResults = DeliveryItems;
                    return;
                }
                else if (SearchText.Trim().Length > 0)
                {
                    SearchResults = DeliveryItems.Where(item => item.ItemName.ToUpper().Contains(SearchText.ToUpper())).ToList();
                }
                else
                {
                    SearchResults = DeliveryItems;
                }
            }
            catch (Exception)
            {
                SearchResults = null;
            }
        }

        bool FilterSearch(object obj)
        {
            if (string.IsNullOrEmpty(query))
                return true;
            else if ((obj as DeliveryItem).ItemName.ToLower().Contains(query.ToLower()))
                return true;
            else
                return false;
        }
        #endregion
        /// <summary>
        /// Equal values, compared with the default comparer, change nothing and raise no event. For
        /// lists this is a reference check, so changing a list in place raises nothing. Otherwise
        /// the value is stored, onChanged runs, and then PropertyChanged fires.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) { return false; }
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// These hide the base class events; because the class lists INotifyPropertyChanged itself,
        /// subscribers through that interface get this event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        public new event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs changeAction)
        {
            CollectionChanged?.Invoke(this, changeAction);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Overrides the base hook with no action, so callbacks leave cart state alone.
        /// </summary>
        public override void OnCallBack()
        {
        }


    }
}
