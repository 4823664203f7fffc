/*
 * Rebuilds the pending-orders list from a server reply. Each parameter string holds one order in
 * "R,@"-separated fields, and each is parsed into a PendingOrder. Each order is then added to the
 * shared DataBuffer through main-thread callbacks queued after a clear. Afterwards it resets the
 * loading flags, hides the loading dialog, and on a background task requests follow-up data. All
 * of this happens in the synchronous DoAction.
 */
using System;
using Xamarin.Essentials;
using GarmeNix.Responses;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace GarmeNix.ServerMessages
{
class HandleOrdersRequest : ServerResult
{
    public Task DoActionAsync(List<string> ProcessParameters)
    {
        return null;
    }
    public void DoAction(List<string> ProcessParameters)
    {
        try
        {
            // Cleared on the main thread, queued ahead of the adds, so the list stays empty
            // until those callbacks run.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Clear();
            });

            // Each parameter string describes one pending order.
            foreach (string OrderField in ProcessParameters)
            {
                string[] ParamtersOrderField = OrderField.Split(new string[] { "R,@" }, StringSplitOptions.None);

                // A string with no separator splits into a single field and is skipped, as with an
                // empty entry.
                if (ParamtersOrderField.Length == 1)
                    continue;

                PendingOrder order = new PendingOrder();

                // Fields 0 to 11 must be present, since index 11 is read. The long fields are
                // parsed with the current culture. The decimal fields use the invariant culture. A
                // failed parse jumps to the catch: later orders are not added, but adds already
                // queued still run.
                order.Id = (long)long.Parse(ParamtersOrderField[0]);
                order.Time = ParamtersOrderField[1];
                order.BuySell = (long)long.Parse(ParamtersOrderField[2]);
                order.Amount = decimal.Parse(ParamtersOrderField[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                order.Symbol = (long)long.Parse(ParamtersOrderField[4]);
                // Fields 5, 8 and 9 may be empty. In that case OpenPrice, Sl or Tp is left
                // unassigned.
                if (ParamtersOrderField[5] != "")
                    order.OpenPrice = decimal.Parse(ParamtersOrderField[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                order.TypeDesc = ParamtersOrderField[6];
                if (ParamtersOrderField[8] != "")
                    order.Sl = decimal.Parse(ParamtersOrderField[8], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                if (ParamtersOrderField[9] != "")
                    order.Tp = decimal.Parse(ParamtersOrderField[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                order.Note = ParamtersOrderField[11];
                order.ManagedTktid = ParamtersOrderField[7];
                // Field 6 is stored both as TypeDesc and as TransType. Field 7 goes to
                // ManagedTktid.
                order.TransType = ParamtersOrderField[6];
                order.FormatValues();

                // order is declared inside the loop, so each callback adds its own order. The list
                // is refreshed once per order.
                MainThread.BeginInvokeOnMainThread(()=>
                {
                    VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Add(order);
                        
                    if (VertexAppManager.Instance.TradePage != null)
                    {
                        VertexAppManager.Instance.TradePage.OrderListDataSource.Refresh();
                    }
                });

            }

        }
        catch (Exception Ex)
        {
            VertexAppManager.Instance.TrackError(Ex);
        }

        // These resets sit after the try/catch, so they run even when parsing stopped early.
        VertexAppManager.Instance.DataBuffer.isLoadingAccount = false;
        VertexAppManager.Instance.ClientService.IsBusy = false;

        Acr.UserDialogs.UserDialogs.Instance.HideLoading();

        // The follow-up requests run on a thread-pool task, so DoAction returns without waiting
        // for them.
        Task.Run(async () =>
                 {
                     VertexAppManager.Instance.ClientService.WaitForSwitchUser = true;

                     // The flag is cleared before the work starts. Later replies skip this block
                     // unless something sets RequestAllData again.
                     if (VertexAppManager.Instance.ClientService.RequestAllData)
                     {
                         VertexAppManager.Instance.ClientService.RequestAllData = false;

                         try
                         {
                    // The try only covers queueing the callback. Errors inside the callback happen
                    // later on the main thread, outside this try.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (VertexAppManager.Instance.MainPage != null)
                        {
                            (VertexAppManager.Instance.MainPage.Children[2] as TradesLazyViewPage).LoadPage();
                            (VertexAppManager.Instance.MainPage.Children[3] as HistoryLazyViewPage).LoadPage();
                            (VertexAppManager.Instance.MainPage.Children[4] as NetTradeLazyViewPage).LoadPage();
                        }
                    });
                }
                         catch (Exception)
                         { }
                VertexAppManager.Instance.ClientService.getDepartments();
                         VertexAppManager.Instance.ClientService.GetMails();
                         VertexAppManager.Instance.ClientService.GetNews();
                // After an account switch, the history page is flagged so it can tell the account
                // changed. Then the switch flag is cleared.
                if (VertexAppManager.Instance.ClientService.AccountSwitched)
                         {
                             VertexAppManager.Instance.ClientService.AccountSwitched = false;
                             if (VertexAppManager.Instance.HistoryPage != null)
                             {
                                 VertexAppManager.Instance.HistoryPage.SelectedAccountChanged = true;
                             }
                         }
                         if (VertexAppManager.Instance.ClientService.IsHiddenLogin)
                         {
                             VertexAppManager.Instance.ClientService.IsHiddenLogin = false;
                         }
                     }

                // The selected server's isNewDelivery flag decides which delivery calls are made.
                // Three calls are made when it is set, one otherwise.
                if (VertexAppManager.Instance.SelectedServer.isNewDelivery)
                     {
                         VertexAppManager.Instance.ClientService.GetFixedOrders();
                         VertexAppManager.Instance.ClientService.GetALLProvider();
                         VertexAppManager.Instance.ClientService.GetAllSymbolsDelivryItems();
                     }
                     else
                     {
                         VertexAppManager.Instance.ClientService.GetAllSymbolsDelivryItems2();
                     }

                     // Alerts are requested every time, whether or not RequestAllData was set.
                     VertexAppManager.Instance.ClientService.GetAlerts();
                 });

    }
}
}
