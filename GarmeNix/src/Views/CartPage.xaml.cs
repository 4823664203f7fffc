/*
 * Shows a cart for one open position: the symbol's delivery items are listed, the user adds items
 * or changes quantities, and a delivery total of weight times quantity is kept against the
 * position amount. The constructor copies the symbol's items, sorts them by weight, and loads a
 * saved bucket list from the symbol's database row, creating that row if absent. It then restores
 * quantities from the bucket list. Each add or quantity change saves the bucket list as JSON, then
 * runs UpdateStatus before UpdateListAddtoCartButton, because the per-item limits read the
 * remaining balance that UpdateStatus sets. The view model is shared through
 * VertexAppManager.Instance, and leaving the page records there whether the cart holds anything.
 */
using System;
using System.Linq;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Buttons;
using GarmeNix.Responses;
using GarmeNix.ViewsModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    public partial class CartPage : ContentPage
    {
        /// <summary>
        /// Database row for this position's symbol; the cart lives in its Cart field and
        /// SaveBucketList writes it back.
        /// </summary>
        private SqliteDB.SymbolDB DBsymbol;
        public CartPage(OpenPosition position)
        {
            InitializeComponent();
            // These assignments need BindingContext to already hold a CartViewModel after
            // InitializeComponent, since the property returns null otherwise.
            VertexAppManager.Instance.CartViewModel = CartViewModel;
            CartViewModel.CartPage = this;
            CartViewModel.Position = position;
            // Holdings and remaining balance both start at the position amount; UpdateStatus later
            // subtracts the delivery total from the holdings.
            CartViewModel.PortfolioHoldings = position.Amount;
            CartViewModel.RemaningBalance = position.Amount;
            CartViewModel.DeliveryTotal = decimal.Zero;
            list.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10 };
            // Each item is copied into a new DeliveryItem, so edits on this page change the copies
            // rather than the symbol's own list.
            CartViewModel.DeliveryItems = CartViewModel.Position.PosSymbol.DeliveryItems
                .Select(x => new DeliveryItem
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
                    Quantity = x.Quantity,
                    IsAddtoCartButtonClicked = x.IsAddtoCartButtonClicked,
                    IsInputLayoutError = x.IsInputLayoutError
                })
                .ToList();

            // Lightest items come first; SearchResults points at this same list instance.
            CartViewModel.DeliveryItems = CartViewModel.DeliveryItems.OrderBy(o => o.ItemWeight).ToList();
            CartViewModel.SearchResults = CartViewModel.DeliveryItems;
            DBsymbol = VertexAppManager.Instance.DBConn.SelectSymbol(position.SymbolName);
            if (DBsymbol == null)
            {
                DBsymbol = new SqliteDB.SymbolDB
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
            if (!string.IsNullOrEmpty(DBsymbol.Cart))
            {
                // The saved cart is a JSON list of DeliveryItem, deserialized into objects
                // separate from DeliveryItems, so matching below goes by ItemID.
                CartViewModel.BucketList = new System.Collections.Generic.List<DeliveryItem>(JsonConvert.DeserializeObject<System.Collections.Generic.List<DeliveryItem>>(DBsymbol.Cart));
            }

            if (CartViewModel.BucketList.Count > 0)
            {
                // Each listed item that matches a saved one gets its saved quantity back; for
                // example, Markup 2.5 and quantity 3 give CurrentMarkup 7.5, while a zero quantity
                // keeps Markup itself.
                foreach (var item in CartViewModel.DeliveryItems)
                {
                    foreach (var bucketItem in CartViewModel.BucketList)
                    {
                        if (bucketItem.ItemID == item.ItemID)
                        {
                            item.Quantity = bucketItem.Quantity;
                            if (item.Quantity == 0)
                            {
                                item.CurrentMarkup = item.Markup;
                            }
                            else
                            {
                                item.CurrentMarkup = item.Markup * (decimal)item.Quantity;
                            }
                            item.IsAddtoCartButtonClicked = true;
                        }
                    }
                }
            }

            // Totals first, then per-item limits, which depend on the balance the totals produce.
            UpdateStatus();
            UpdateListAddtoCartButton();
            // Only branch departments are offered in the picker.
            foreach (var item in VertexAppManager.Instance.DataBuffer.DepartmentsBuffer)
            {
                if (item.IsBranch == true)
                {
                    CartViewModel.Departments.Add(item);
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The shared manager is told whether the cart holds any items once the page is left.
            if (CartViewModel.BucketList.Count > 0)
            {
                VertexAppManager.Instance.IsCartVisible = true;
            }
            else
            {
                VertexAppManager.Instance.IsCartVisible = false;
            }
        }

        public CartViewModel CartViewModel => BindingContext as CartViewModel;

        private void addToCartButton_Clicked(object sender, System.EventArgs e)
        {
            // The button carries the item as CommandParameter; it is looked up again by ItemID so
            // the page's own copy is the one changed.
            var selectedItem = (DeliveryItem)((SfButton)sender).CommandParameter;
            var queryResult = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(selectedItem.ItemID));
            if (queryResult == null)
            {
                return;
            }

            queryResult.IsAddtoCartButtonClicked = true;
            queryResult.Quantity += 1;
            // Truncated by the long cast; for example, balance 100 and weight 30 give 3.
            // UpdateListAddtoCartButton recomputes it at the end of this handler.
            queryResult.MaximumQuantity = (long)(CartViewModel.RemaningBalance / (decimal)queryResult.ItemWeight * 1);
            if (queryResult.Quantity == 0)
            {
                queryResult.Quantity += 1;
            }

            // Only the press that brings the quantity to 1 adds the item, so repeated presses
            // raise the quantity of the same object already in the bucket list, without
            // duplicates.
            if (queryResult.Quantity == 1)
            {
                CartViewModel.BucketList.Add(queryResult);
            }
            queryResult.CurrentMarkup = queryResult.Quantity * queryResult.Markup;

            //SAVE to DB
            SaveBucketList();
            UpdateStatus();
            UpdateListAddtoCartButton();
        }

        private void quantityNumeric_ValueChanged(object sender, ValueEventArgs e)
        {
            // The numeric control's Watermark carries the ItemID of the item it edits.
            var id = ((SfNumericUpDown)sender).Watermark;
            var queryResult = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(id));
            // At zero the item is unmarked and its bucket entry removed; the break right after
            // Remove keeps the foreach from continuing over the changed list.
            if (queryResult.Quantity == 0)
            {
                queryResult.CurrentMarkup = queryResult.Quantity;
                queryResult.IsAddtoCartButtonClicked = false;
                foreach (var item in CartViewModel.BucketList)
                {
                    if (item.ItemID == queryResult.ItemID)
                    {
                        CartViewModel.BucketList.Remove(item);
                        break;
                    }
                }
            }
            else
            {
                // Otherwise the bucket entry with the same ID takes the new quantity; if none
                // matches, neither the entry nor CurrentMarkup changes.
                foreach (var item in CartViewModel.BucketList)
                {
                    if (item.ItemID == queryResult.ItemID)
                    {
                        item.Quantity = queryResult.Quantity;
                        queryResult.CurrentMarkup = queryResult.Quantity * queryResult.Markup;
                        break;
                    }
                }
            }
            //SAVE to DB
            SaveBucketList();
            UpdateStatus();
            UpdateListAddtoCartButton();
        }

        /// <summary>
        /// Sums weight times quantity over the bucket list; for example, weights 2 and 5 with
        /// quantities 3 and 1 give 11, and holdings of 20 leave a balance of 9.
        /// </summary>
        private void UpdateStatus()
        {
            if (CartViewModel.BucketList.Count > 0)
            {
                CartViewModel.DeliveryTotal = decimal.Zero;
                CartViewModel.RemaningBalance = CartViewModel.Position.Amount;
                foreach (var item in CartViewModel.BucketList)
                {
                    CartViewModel.DeliveryTotal += (decimal)item.ItemWeight * (decimal)item.Quantity;
                }
                CartViewModel.RemaningBalance = CartViewModel.PortfolioHoldings - CartViewModel.DeliveryTotal;
                // Any overdraw, even by a fraction, resets the whole cart rather than undoing only
                // the last change.
                if (CartViewModel.RemaningBalance < decimal.Zero)
                {

                    // Every listed quantity is cleared and the totals go back to the full position
                    // amount; the bucket list is emptied and saved as well.
                    foreach (var item in CartViewModel.DeliveryItems)
                    {
                        item.Quantity = 0;
                        item.IsAddtoCartButtonClicked = false;
                        CartViewModel.DeliveryTotal = decimal.Zero;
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

        /// <summary>
        /// Refreshes each item's maximum and hint, and disables an item when one unit weighs more
        /// than the remaining balance; a balance of 9 disables weight 10 but not weight 9.
        /// </summary>
        private void UpdateListAddtoCartButton()
        {
            foreach (var item in CartViewModel.DeliveryItems)
            {
                UpdateMaxQuantity(item.ItemID);
                UpdateItemHintText(item.ItemID);

                if ((decimal)item.ItemWeight * 1 > CartViewModel.RemaningBalance)
                {
                    item.IsEnabled = false;
                }
                else
                {
                    item.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The maximum is the current quantity plus the further units that fit the balance; for
        /// example, balance 9, weight 2 and quantity 3 give 4.5 + 3 = 7.5, stored as 7. The balance
        /// already excludes this item's own weight, so its current quantity is counted back in.
        /// </summary>
        private void UpdateMaxQuantity(string id)
        {
            var queryResult = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(id));
            var res = CartViewModel.RemaningBalance / (decimal)queryResult.ItemWeight * 1;
            long current = queryResult.Quantity;
            queryResult.MaximumQuantity = (long)(res + current);
        }

        private void UpdateItemHintText(string id)
        {
            var queryResult = CartViewModel.DeliveryItems.FirstOrDefault(x => x.ItemID.Equals(id));
            // Reads the maximum set just before by UpdateMaxQuantity, so the two must run in that
            // order.
            queryResult.HintText = $"Min: 0 and Max: {queryResult.MaximumQuantity}";
            queryResult.IsInputLayoutError = false;
        }

        /// <summary>
        /// Writes the whole bucket list as JSON into the symbol row, sets the row's Id to the
        /// position's Id, then updates and commits. Any exception is caught and dropped, so the
        /// page keeps running with the in-memory cart.
        /// </summary>
        private void SaveBucketList()
        {
            try
            {
                DBsymbol.Cart = JsonConvert.SerializeObject(CartViewModel.BucketList);
                DBsymbol.Id = CartViewModel.Position.Id;
                VertexAppManager.Instance.DBConn.db.Update(DBsymbol);
                VertexAppManager.Instance.DBConn.db.Commit();
            }
            catch (Exception)
            {

            }
        }

        private void pickerDepartment_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The flag is only ever set here, never cleared.
            if (CartViewModel.SelectedDepartment != null)
            {
                CartViewModel.IsDepartmentSelected = true;
            }
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Focusing a Xamarin.Forms Picker opens its list, so tapping the image opens the
            // department picker.
            pickerDepartment.Focus();
        }
    }
}
