/*
 * Drives a delivery cart page for one open position or one fixed order. Each constructor copies
 * the symbol's enabled delivery items with NOP above zero, restores a cart saved as JSON on the
 * symbol's local row, and reconciles the saved quantities with the current items. The budget is
 * PortfolioHoldings, which is the position's Amount or the order's RemainingAmount. Each add or
 * quantity change updates BucketList and saves it with SaveBucketList, then reruns the status
 * method for whichever of Position or Order is set, and finally refreshes every item's enabled
 * flag, maximum quantity and hint. All shared state lives in the CartViewModel taken from the
 * binding context, which is also published on VertexAppManager.
 */
using FFImageLoading;
using Newtonsoft.Json;
using static GarmeNix.SqliteDB;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public partial class CartPage2 : ContentPage
    {
        /// <summary>
        /// Local row for the symbol: its Cart column holds the cart as JSON and its Id column holds
        /// the position or order that last saved it. It is null only in the order constructor, when
        /// the symbol has no row.
        /// </summary>
        SymbolDB DBsymbol;

        /// <summary>
        /// Opens the cart for an open position, budgeting against the position's Amount. The steps
        /// run in this order: build the item list, load or create the symbol row, restore and
        /// reconcile the saved cart, then compute totals and button states.
        /// </summary>
        public CartPage2(OpenPosition position)
        {
            InitializeComponent();
            // Publishes the view model so other parts of the app can reach this cart; the next
            // line gives the view model a reference back to the page.
            VertexAppManager.Instance.CartViewModel = CartViewModel;
            CartViewModel.CartPage2 = this;
            CartViewModel.Position = position;
            // PortfolioHoldings is the fixed budget. RemaningBalance starts equal to it and is
            // lowered by UpdateStatusForPos once a saved cart is restored.
            CartViewModel.PortfolioHoldings = position.Amount;
            CartViewModel.RemaningBalance = position.Amount;
            CartViewModel.DeliveryTotal = decimal.Zero;
            list.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10};
            // Copies each enabled item with NOP above zero into a new DeliveryItem, so quantity
            // and markup edits here leave the symbol's own items untouched. CurrentMarkup starts
            // at the unit Markup, and ProviderName is looked up from the provider buffer.
            CartViewModel.DeliveryItems = CartViewModel.Position.PosSymbol.DeliveryItems.Where(a => a.ItemEnabled && a.NOP > 0).Select(x => new DeliveryItem
            {
                SymbolID = x.SymbolID,
                ItemID = x.ItemID,
                ItemDesc = x.ItemDesc,
                ItemEnabled = x.ItemEnabled,
                ItemName = x.ItemName,
                ItemNumber = x.ItemNumber,
                ItemWeight = x.ItemWeight,
                ImageLink = x.ImageLink,
                ErrorText = x.ErrorText,
                HintText = x.HintText,
                Markup = x.Markup,
                CurrentMarkup = x.Markup,
                Quantity = x.Quantity,
                NOP = x.NOP,
                ItemProvider = x.ItemProvider,
                ProviderName = VertexAppManager.Instance.DataBuffer.GetProvider(x.ItemProvider).ProvidertName,
                IsAddtoCartButtonClicked = x.IsAddtoCartButtonClicked,
                IsInputLayoutError = x.IsInputLayoutError
            }).ToList();
            // Sorted by ascending ItemWeight. SearchResults points at the same list, so an edit to
            // an item shows in both.
            CartViewModel.DeliveryItems = CartViewModel.DeliveryItems.OrderBy(o => o.ItemWeight).ToList();
            CartViewModel.SearchResults = CartViewModel.DeliveryItems;
            DBsymbol = VertexAppManager.Instance.DBConn.SelectSymbol(position.SymbolName);
            if (DBsymbol == null)
            {
                DBsymbol = new SymbolDB
                {
                    IsVisible = position.PosSymbol.IsDisplay,
                    SymbolName = position.SymbolName,
                    Index = position.PosSymbol.AllIndex,
                    GroupingIndex = position.PosSymbol.GroupingIndex,
                    FavIndex = position.PosSymbol.FavoritIndex,
                    IsFavorite = position.PosSymbol.IsFavorite
                };
                // A symbol never hidden, favourited or customized has no row yet; it is created
                // as hiding a symbol creates it, so the cart can be saved with it.
                VertexAppManager.Instance.DBConn.db.Insert(DBsymbol);
                VertexAppManager.Instance.DBConn.db.Commit();
            }
            CartViewModel.DBsymbol = DBsymbol;
            // A null or empty Cart leaves BucketList as the view model already holds it.
            if (!string.IsNullOrEmpty(DBsymbol.Cart))
            {
                CartViewModel.BucketList = new List<DeliveryItem>(JsonConvert.DeserializeObject<List<DeliveryItem>>(DBsymbol.Cart));
            }
            // The row's Id records which position last saved the cart. A cart saved for a
            // different position is discarded so that it does not apply to this one.
            if (DBsymbol.Id != position.Id)
            {
                CartViewModel.BucketList.Clear();
            }

            // Reconciles the restored cart with the current items by ItemID. For example, a saved
            // quantity of 7 on an item with NOP 5 is lowered to 5 in both the saved entry and the
            // list item, and CurrentMarkup becomes 5 times Markup. Saved entries with no matching
            // item get quantity 0.
            if (CartViewModel.BucketList.Count > 0)
            {
                bool match;
                foreach (var item in CartViewModel.DeliveryItems)
                {
                    match = false;
                    foreach (var item2 in CartViewModel.BucketList)
                    {
                        if (item2.ItemID == item.ItemID)
                        {
                            match = true;
                            if (item.ItemEnabled && item.NOP > 0)
                            {
                                if (item.ItemEnabled)
                                {
                                    if (item.NOP < item2.Quantity)
                                    {
                                        item2.Quantity = item.NOP;
                                    }
                                    // The list item takes the clamped saved quantity.
                                    // CurrentMarkup shows the line total, or the unit Markup when
                                    // the quantity is zero.
                                    item.Quantity = item2.Quantity;
                                    if (item.Quantity == 0)
                                    {
                                        item.CurrentMarkup = item.Markup;
                                    }
                                    else
                                    {
                                        item.CurrentMarkup = (decimal)item.Quantity * item.Markup;
                                    }
                                    // Marks the item as already added to the cart.
                                    item.IsAddtoCartButtonClicked = true;
                                }
                            }
                            else
                            {
                                item.Quantity = 0;
                                item.IsAddtoCartButtonClicked = false;
                                item2.Quantity = 0;
                            }

                        }
                        if (!CartViewModel.DeliveryItems.Any(d => d.ItemID == item2.ItemID))
                        {
                            item2.Quantity = 0;
                        }
                    }
                }
            }
            else
            {
                // With nothing restored, each item shows its unit Markup.
                foreach (var item in CartViewModel.DeliveryItems)
                {
                    item.CurrentMarkup = item.Markup;
                }
            }
            // Totals must be computed first, because UpdateListAddtoCartButton compares each
            // item's weight and maximum quantity against RemaningBalance.
            UpdateStatusForPos();
            UpdateListAddtoCartButton();
            // Only departments flagged IsBranch are offered, and they are appended to whatever
            // Departments already holds.
            foreach (Departement departement in VertexAppManager.Instance.DataBuffer.DepartmentsBuffer)
            {
                if (departement.IsBranch)
                {
                    CartViewModel.Departments.Add(departement);
                }
            }
            // Closes the Acr.UserDialogs loading indicator now that the page is filled.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        /// <summary>
        /// Opens the cart for a fixed order, budgeting against the order's RemainingAmount. The
        /// steps match the position constructor, except that no symbol row is created: if none
        /// exists, DBsymbol stays null, no saved cart is loaded and SaveBucketList writes nothing.
        /// </summary>
        public CartPage2(FixedOrder position)
        {
            InitializeComponent();
            VertexAppManager.Instance.CartViewModel = CartViewModel;
            CartViewModel.CartPage2 = this;
            CartViewModel.Order = position;
            CartViewModel.PortfolioHoldings = position.RemainingAmount;
            CartViewModel.RemaningBalance = position.RemainingAmount;
            CartViewModel.DeliveryTotal = decimal.Zero;
            list.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10};
            CartViewModel.DeliveryItems = CartViewModel.Order.OrderSymbol.DeliveryItems.Where(a => a.ItemEnabled && a.NOP > 0).Select(x => new DeliveryItem
            {
                SymbolID = x.SymbolID,
                ItemID = x.ItemID,
                ItemDesc = x.ItemDesc,
                ItemEnabled = x.ItemEnabled,
                ItemName = x.ItemName,
                ItemNumber = x.ItemNumber,
                ItemWeight = x.ItemWeight,
                ImageLink = x.ImageLink,
                ErrorText = x.ErrorText,
                HintText = x.HintText,
                Markup = x.Markup,
                Quantity = x.Quantity,
                NOP = x.NOP,
                CurrentMarkup = x.Markup,
                ItemProvider = x.ItemProvider,
                ProviderName = VertexAppManager.Instance.DataBuffer.GetProvider(x.ItemProvider).ProvidertName,
                IsAddtoCartButtonClicked = x.IsAddtoCartButtonClicked,
                IsInputLayoutError = x.IsInputLayoutError
            }).ToList();
            CartViewModel.DeliveryItems = CartViewModel.DeliveryItems.OrderBy(o => o.ItemWeight).ToList();
            CartViewModel.SearchResults = CartViewModel.DeliveryItems;
            DBsymbol = VertexAppManager.Instance.DBConn.SelectSymbol(position.SymbolName);
            CartViewModel.DBsymbol = DBsymbol;
            if (DBsymbol != null && !string.IsNullOrEmpty(DBsymbol.Cart))
            {
                CartViewModel.BucketList = new List<DeliveryItem>(JsonConvert.DeserializeObject<List<DeliveryItem>>(DBsymbol.Cart));
            }
            // A cart saved for another position or order Id is discarded.
            if (DBsymbol != null && DBsymbol.Id != position.Id)
            {
                CartViewModel.BucketList.Clear();
            }
            if (CartViewModel.BucketList.Count > 0)
            {
                bool match;
                foreach (var item in CartViewModel.DeliveryItems)
                {
                    match = false;
                    foreach (var item2 in CartViewModel.BucketList)
                    {
                        if (item2.ItemID == item.ItemID)
                        {
                            match = true;
                            if (item.ItemEnabled && item.NOP > 0)
                            {
                                if (item.ItemEnabled)
                                {
                                    if (item.NOP < item2.Quantity)
                                    {
                                        item2.Quantity = item.NOP;
                                    }
                                    item.Quantity = item2.Quantity;
                                    if (item.Quantity == 0)
                                    {
                                        item.CurrentMarkup = item.Markup;
                                    }
                                    else
                                    {
                                        item.CurrentMarkup = (decimal)item.Quantity * item.Markup;
                                    }
                                    item.IsAddtoCartButtonClicked = true;
                                }
                            }
                            else
                            {
                                item.Quantity = 0;
                                item.IsAddtoCartButtonClicked = false;
                                item2.Quantity = 0;
                            }
                        }
                        if (!CartViewModel.DeliveryItems.Any(d => d.ItemID == item2.ItemID))
                        {
                            item2.Quantity = 0;
                        }
                    }
                }
            }
            else
            {
                foreach (var item in CartViewModel.DeliveryItems)
                {
                    item.CurrentMarkup = item.Markup;
                }
            }
            // Computes the totals against the order's remaining amount.
            UpdateStatus2();
            UpdateListAddtoCartButton();
            foreach (Departement departement in VertexAppManager.Instance.DataBuffer.DepartmentsBuffer)
            {
                if (departement.IsBranch)
                {
                    CartViewModel.Departments.Add(departement);
                }
            }
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Records on the app manager whether the cart still holds items when the page is left.
            if (CartViewModel.BucketList.Count > 0)
            {
                VertexAppManager.Instance.IsCartVisible = true;
            }
            else
            {
                VertexAppManager.Instance.IsCartVisible = false;
            }
        }
        /// <summary>
        /// Null when the binding context is not a CartViewModel. The constructors use it right
        /// after InitializeComponent, so the context must be set by then.
        /// </summary>
        public CartViewModel CartViewModel => BindingContext as CartViewModel;

        /// <summary>
        /// Adds one unit of the tapped item. The button's CommandParameter carries the item, which
        /// is looked up again in DeliveryItems by ItemID; an item that is not in the list is
        /// ignored.
        /// </summary>
        private void addToCartButton_Clicked(object sender, EventArgs e)
        {
            DeliveryItem selectedItem = (DeliveryItem)((SfButton)sender).CommandParameter;
            DeliveryItem deliveryItem = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(selectedItem.ItemID));
            if (deliveryItem == null)
            {
                return;
            }
            deliveryItem.IsAddtoCartButtonClicked = true;
            deliveryItem.Quantity += 1;
            // Provisional limit taken from the balance before this unit is counted;
            // UpdateListAddtoCartButton recomputes it afterwards. For example, a balance of 60 and
            // a weight of 25 give 2.4, which is cast down to 2.
            deliveryItem.MaximumQuantity = (long)((CartViewModel.RemaningBalance / (decimal)deliveryItem.ItemWeight) * 1);
            if (deliveryItem.Quantity == 0)
            {
                deliveryItem.Quantity += 1;
            }
            if (deliveryItem.Quantity >= 1)
            {
                // The bucket holds the list item itself, not a copy, so later quantity edits
                // change the bucket entry too.
                CartViewModel.BucketList.Add(deliveryItem);
            }
            deliveryItem.CurrentMarkup = deliveryItem.Quantity * deliveryItem.Markup;
            // Saving happens before the status update. If the status update finds the balance
            // overdrawn, it clears the cart and saves again.
            SaveBucketList();
            // Position and Order are set by different constructors, and the status method for
            // whichever is set is run.
            if (CartViewModel.Position != null)
            {
                UpdateStatus();
            }
            else if (CartViewModel.Order != null)
            {
                UpdateStatus2();
            }
            UpdateListAddtoCartButton();
        }

        /// <summary>
        /// Runs when an item's quantity spinner changes. The control's Watermark holds the ItemID,
        /// and the new quantity is read from the list item's Quantity rather than from the event
        /// arguments.
        /// </summary>
        private void quantityNumeric_ValueChanged(object sender, ValueEventArgs e)
        {
            string id = ((SfNumericUpDown)sender).Watermark;
            DeliveryItem deliveryItem = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(id));
            // A quantity of zero takes the item out of the cart and resets its markup to the unit
            // Markup.
            if (deliveryItem.Quantity == 0)
            {
                deliveryItem.IsAddtoCartButtonClicked = false;
                deliveryItem.CurrentMarkup = deliveryItem.Markup;
                foreach (var item in CartViewModel.BucketList)
                {
                    if (item.ItemID== deliveryItem.ItemID)
                    {
                        // The removal during the foreach is followed at once by break, so the
                        // enumerator is not used after the list has changed.
                        CartViewModel.BucketList.Remove(item);
                        break;
                    }
                }
            }
            else
            {
                // Otherwise the matching cart entry takes the new quantity. This matters for
                // entries restored from JSON, which are separate objects from the list items.
                foreach (var item in CartViewModel.BucketList)
                {
                    if (item.ItemID == deliveryItem.ItemID)
                    {
                        deliveryItem.CurrentMarkup = deliveryItem.Quantity * deliveryItem.Markup;
                        item.Quantity = deliveryItem.Quantity;
                        break;
                    }
                }
            }
            // An empty cart is written as well, so after the last item is removed the stored JSON
            // holds an empty cart.
            SaveBucketList();
            if (CartViewModel.Position != null)
            {
                UpdateStatus();
            }
            else if (CartViewModel.Order != null)
            {
                UpdateStatus2();
            }
            UpdateListAddtoCartButton();
        }

        /// <summary>
        /// Recomputes totals against the position budget. For example, a budget of 100 with cart
        /// entries of weight 2.5 times 4 and weight 10 times 3 gives a DeliveryTotal of 40 and a
        /// RemaningBalance of 60.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                if (CartViewModel.BucketList.Count > 0)
                {
                    CartViewModel.DeliveryTotal = 0;
                    CartViewModel.RemaningBalance = CartViewModel.Position.Amount;
                    foreach (var item in CartViewModel.BucketList)
                    {
                        CartViewModel.DeliveryTotal += ((decimal)item.ItemWeight * (decimal)item.Quantity);
                    }
                    CartViewModel.RemaningBalance = CartViewModel.PortfolioHoldings - CartViewModel.DeliveryTotal;
                    // An overdrawn cart is not trimmed: every item is reset to zero, the cart is
                    // emptied and the empty cart is saved.
                    if (CartViewModel.RemaningBalance < 0)
                    {
                        foreach (var item in CartViewModel.DeliveryItems)
                        {
                            item.Quantity = 0;
                            item.IsAddtoCartButtonClicked = false;
                            CartViewModel.DeliveryTotal = 0;
                            CartViewModel.RemaningBalance = CartViewModel.Position.Amount;
                        }
                        CartViewModel.BucketList.Clear();
                        SaveBucketList();
                    }
                }
                else
                {
                    CartViewModel.DeliveryTotal = decimal.Zero;
                    CartViewModel.RemaningBalance = CartViewModel.Position.Amount;
                }
            }
            catch (Exception)
            {
                // Any exception, such as one thrown when Position is null, falls back to the
                // order-based calculation.
                UpdateStatus2();
            }
        }

        /// <summary>
        /// Same calculation as UpdateStatus, but it resets the balance from the order's
        /// RemainingAmount. On an exception it falls back to UpdateStatus.
        /// </summary>
        private void UpdateStatus2()
        {
            try
            {
                if (CartViewModel.BucketList.Count > 0)
                {
                    CartViewModel.DeliveryTotal = 0;
                    CartViewModel.RemaningBalance = CartViewModel.Order.RemainingAmount;
                    foreach (var item in CartViewModel.BucketList)
                    {
                        CartViewModel.DeliveryTotal += ((decimal)item.ItemWeight * (decimal)item.Quantity);
                    }
                    CartViewModel.RemaningBalance = CartViewModel.PortfolioHoldings - CartViewModel.DeliveryTotal;
                    if (CartViewModel.RemaningBalance < 0)
                    {
                        foreach (var item in CartViewModel.DeliveryItems)
                        {
                            item.Quantity = 0;
                            item.IsAddtoCartButtonClicked = false;
                            CartViewModel.DeliveryTotal = 0;
                            CartViewModel.RemaningBalance = CartViewModel.Order.RemainingAmount;
                        }
                        CartViewModel.BucketList.Clear();
                        SaveBucketList();
                    }
                }
                else
                {
                    CartViewModel.DeliveryTotal = 0;
                    CartViewModel.RemaningBalance = CartViewModel.Order.RemainingAmount;
                }
            }
            catch (Exception)
            {
                UpdateStatus();
            }
        }

        /// <summary>
        /// Variant run once by the position constructor. On any exception it falls back to
        /// UpdateStatus.
        /// </summary>
        private void UpdateStatusForPos()
        {
            try
            {
                if (CartViewModel.BucketList.Count > 0)
                {
                    CartViewModel.DeliveryTotal = 0;
                    CartViewModel.RemaningBalance = CartViewModel.Position.Amount;
                    foreach (var item in CartViewModel.BucketList)
                    {
                        CartViewModel.DeliveryTotal += ((decimal)item.ItemWeight * (decimal)item.Quantity);
                    }
                    CartViewModel.RemaningBalance = CartViewModel.PortfolioHoldings - CartViewModel.DeliveryTotal;
                    if (CartViewModel.RemaningBalance < 0)
                    {
                        foreach (var item in CartViewModel.DeliveryItems)
                        {
                            item.Quantity = 0;
                            item.IsAddtoCartButtonClicked = false;
                            CartViewModel.DeliveryTotal = 0;
                            CartViewModel.RemaningBalance = CartViewModel.Order.RemainingAmount;
                        }
                        CartViewModel.BucketList.Clear();
                        SaveBucketList();
                    }
                }
                else
                {
                    CartViewModel.DeliveryTotal = 0;
                    CartViewModel.RemaningBalance = CartViewModel.Position.Amount;
                }
            }
            catch (Exception)
            {
                UpdateStatus();
            }
        }
        /// <summary>
        /// Sets each item's IsEnabled from the current RemaningBalance, so it must run after a
        /// status method. A zero weight disables the item, which also keeps UpdateMaxQuantity from
        /// dividing by zero. An item heavier than the balance is disabled as well.
        /// </summary>
        private void UpdateListAddtoCartButton()
        {
            foreach (var item in CartViewModel.DeliveryItems)
            {
                if(item.ItemWeight == 0)
                {
                    item.IsEnabled = false;
                }
                else if ((decimal)item.ItemWeight * 1 > CartViewModel.RemaningBalance)
                {
                    item.IsEnabled = false;
                }
                else
                {
                    item.IsEnabled = true;
                    // The maximum quantity must be updated before the hint, which displays it.
                    UpdateMaxQuantity(item.ItemID);
                    UpdateItemHintText(item.ItemID);
                }
            }
        }
        /// <summary>
        /// The maximum is the number of units the remaining balance still buys plus the units
        /// already chosen, capped at NOP. For example, a balance of 60, a weight of 25 and a
        /// quantity of 2 give 2.4 + 2 = 4.4, truncated to 4; with NOP 3 it becomes 3.
        /// </summary>
        private void UpdateMaxQuantity(string id)
        {
            DeliveryItem item = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(id));

            decimal a = CartViewModel.RemaningBalance / (decimal)item.ItemWeight * 1;
            long b = item.Quantity;

            item.MaximumQuantity = (long)(a + b);
            if (item.MaximumQuantity > item.NOP)
            {
                item.MaximumQuantity = item.NOP;
            }
        }
        private void UpdateItemHintText(string id)
        {
            DeliveryItem item = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(id));
            // Builds the localized "Min: 0 Max: n" hint and clears any input error shown on the
            // item.
            item.HintText = $"{ LocalizationResourceManager.Current.GetValue("Min")}: 0     { LocalizationResourceManager.Current.GetValue("Max")}: {item.MaximumQuantity}";
            item.IsInputLayoutError = false;
        }

        /// <summary>
        /// Writes the cart as JSON into the symbol row and stamps the row with the current position
        /// or order Id, which the constructors compare on the next visit. It does nothing when
        /// there is no row. Any database or serialization exception is swallowed, which leaves the
        /// cart only in memory.
        /// </summary>
        private void SaveBucketList()
        {
            try
            {
                if (CartViewModel.Position != null)
                {
                    if (DBsymbol != null)
                    {
                        DBsymbol.Cart = JsonConvert.SerializeObject(CartViewModel.BucketList);
                        DBsymbol.Id = CartViewModel.Position.Id;
                        VertexAppManager.Instance.DBConn.db.Update(DBsymbol);
                        VertexAppManager.Instance.DBConn.db.Commit();
                    }
                }
                else if (CartViewModel.Order != null)
                {
                    if (DBsymbol != null)
                    {
                        DBsymbol.Cart = JsonConvert.SerializeObject(CartViewModel.BucketList);
                        DBsymbol.Id = CartViewModel.Order.Id;
                        VertexAppManager.Instance.DBConn.db.Update(DBsymbol);
                        VertexAppManager.Instance.DBConn.db.Commit();
                    }
                }
            }
            catch (Exception)
            {
            }
            
        }

        private void pickerDepartment_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Flags a department as chosen once the picker holds a selection; nothing here sets
            // the flag back to false.
            if (CartViewModel.SelectedDepartment != null)
            {
                CartViewModel.IsDepartmentSelected = true;
            }
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Focusing the department picker opens its selection, so the image button acts as the
            // picker's trigger.
            pickerDepartment.Focus();
        }
    }
}
