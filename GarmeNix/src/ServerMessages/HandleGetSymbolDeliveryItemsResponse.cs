/*
 * Rebuilds a symbol's delivery items from a server reply. It also checks whether an enabled item
 * fits within the amount of the current delivery order. Then, on the main thread, it either opens
 * the cart page for that order or shows a toast and hides the loading dialog. The order checked is
 * DeliveryFixedOrder while the data buffer's isFixing flag is set, and DeliveryOrder otherwise.
 * Each row is split on "R,@". The symbol ID is read only from field 1 of the first row, and every
 * row's item goes to that symbol.
 */
namespace GarmeNix.ServerMessages
{
    using Acr.UserDialogs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using GarmeNix.Responses;
    using Xamarin.CommunityToolkit.Helpers;
    using Xamarin.Essentials;
    using GarmeNix.Views;

    internal class HandleGetSymbolDeliveryItemsResponse : ServerResult
    {

        #region Private Fields

        /// <summary>
        /// itemData holds the fields of the row being processed; itemData1 holds the first row's
        /// fields and is read only for the symbol ID.
        /// </summary>
        private string[] itemData = null;
        private string[] itemData1 = null;

        #endregion

        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            var deliveryFound = false;
            var deliveryPossible = false;

            var symbol = new MWSymbol();
            itemData1 = ProcessParameters[0].Split(new string[] { "R,@" }, System.StringSplitOptions.None);
            // The symbol with this ID must already be in the symbols buffer for the steps below.
            VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(itemData1[1]), out symbol);

            // Cleared first so items from an earlier reply do not stay next to this reply's items.
            symbol.DeliveryItems.Clear();

            foreach (var item in ProcessParameters)
            {
                itemData = item.Split(new string[] { "R,@" }, System.StringSplitOptions.None);

                // Field 3 is the item ID looked up in the data buffer. Fields 4, 5 and 7 give its
                // weight, its enabled flag ("1" means enabled) and NOP. The provider name comes
                // from the item's provider.
                var deliveryItem = VertexAppManager.Instance.DataBuffer.GetDeliveryItem(itemData[3]);

                deliveryItem.ItemWeight = double.Parse(itemData[4]);
                deliveryItem.NOP = long.Parse(itemData[7]);
                deliveryItem.ProviderName = VertexAppManager.Instance.DataBuffer.GetProvider(deliveryItem.ItemProvider).ProvidertName;
                deliveryItem.ItemEnabled = itemData[5] == "1" ? true : false;

                // An item counts only when both the row (ItemEnabled) and the buffered item
                // (IsEnabled) enable it. Delivery is possible if at least one such item weighs no
                // more than the order amount; for example, amount 10 with weights 20 and 5 passes
                // on the 5.
                if (deliveryItem.ItemEnabled && deliveryItem.IsEnabled)
                {
                    //check if possible
                    if (VertexAppManager.Instance.DataBuffer.isFixing)
                    {
                        // A fixing order is compared by its remaining amount; a position order by
                        // its full Amount.
                        if (VertexAppManager.Instance.DataBuffer.DeliveryFixedOrder.RemainingAmount >= (decimal)deliveryItem.ItemWeight)
                        {
                            deliveryPossible = true;
                        }
                    }
                    else
                    {
                        if (VertexAppManager.Instance.DataBuffer.DeliveryOrder.Amount >= (decimal)deliveryItem.ItemWeight)
                        {
                            deliveryPossible = true;
                        }
                    }
                    deliveryFound = true;
                }

                // An item is added only if IsEnabled, and only once per ItemID, so a repeated item
                // in one reply is kept once.
                if (!symbol.DeliveryItems.Exists(x => x.ItemID == deliveryItem.ItemID) && deliveryItem.IsEnabled)
                {
                    symbol.DeliveryItems.Add(deliveryItem);
                }
            }

            // With no enabled item, or none that fits the amount, the NoDeliveryItem toast is
            // shown; otherwise the cart page is tried.
            if (deliveryFound)
            {
                if (deliveryPossible)
                {
                    // Navigation, toasts and the loading dialog are UI work, so they run on the
                    // main thread.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {


                        if (VertexAppManager.Instance.DataBuffer.isFixing)
                        {
                            // The cart opens only if the order's own symbol has an enabled item
                            // with non-zero weight and non-zero NOP.
                            var checkDeliveryItemsEnabled = VertexAppManager.Instance.DataBuffer.DeliveryFixedOrder.OrderSymbol.DeliveryItems.Where(a => a.ItemEnabled && a.ItemWeight != 0 && a.NOP != 0).FirstOrDefault();
                            if (checkDeliveryItemsEnabled != null)
                            {
                                await VertexAppManager.Instance.Navigation.PushAsync(new CartPage2(VertexAppManager.Instance.DataBuffer.DeliveryFixedOrder));
                            }
                            else
                            {
                                App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoDeliver"));
                                // The loading dialog is hidden here on the toast paths; the cart
                                // path does not hide it.
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            var checkDeliveryItemsEnabled = VertexAppManager.Instance.DataBuffer.DeliveryOrder.PosSymbol.DeliveryItems.Where(a => a.ItemEnabled && a.ItemWeight != 0 && a.NOP != 0).FirstOrDefault();
                            if (checkDeliveryItemsEnabled != null)
                            {
                                await VertexAppManager.Instance.Navigation.PushAsync(new CartPage2(VertexAppManager.Instance.DataBuffer.DeliveryOrder));
                            }
                            else
                            {
                                App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoDeliver"));
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoDeliveryItem"));
                        UserDialogs.Instance.HideLoading();
                    });
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoDeliveryItem"));
                    UserDialogs.Instance.HideLoading();
                });
            }
        }

        #endregion
    }
}
