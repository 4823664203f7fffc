/*
 * Turns the server's reply to a market order into user feedback and, for accepted pending orders,
 * into an entry in the shared pending-order buffer. Index 0 of the reply is either one of a fixed
 * set of negative rejection codes or a positive order number. Each rejection shows a localized
 * error toast and writes an English journal line naming the logged-in user and account. A positive
 * number is handled in one of three ways, chosen by index 1 and the request the client last sent.
 * Only the pending-order branch changes shared state, and it does that change on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
namespace GarmeNix.ServerMessages
{
    class HandleNewMarketRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // The id is both a result code and an order number: listed negatives are rejections,
            // positives are orders, and zero or an unlisted negative goes to the default case,
            // which then does nothing.
            long id = Int64.Parse(ProcessParameters[0]);
            // This is parsed before the switch, so index 1 must hold an integer even in a
            // rejection reply, or Int32.Parse throws before any message appears. The value 2
            // selects the pending-order branch below.
            int BuySell = Int32.Parse(ProcessParameters[1]);
            switch (id)
            {
                // Every rejection case follows this pattern: a toast flagged true together with a
                // journal line. None of these cases touch any buffer, so after a rejection the
                // client's order lists stay as they were.
                case -2:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("NoEnoughMoney"), true);
                    App.SaveInJournal("Not enough Money to take new trades for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -1:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("AccountIsDeleted"), true);
                    App.SaveInJournal("Account is deleted for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -5:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("TradeIsClose"), true);
                    App.SaveInJournal("Trading Is Closed for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -50:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("MarketConditionViolated"), true);
                    App.SaveInJournal("Cannot place order, market Condition Violated for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -51:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("BadConnection"), true);
                    App.SaveInJournal("Disconnected due to bad connection for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -52:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("QuantityReached"), true);
                    App.SaveInJournal("Maximum holding quantity already reached for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -53:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("EquityReached"), true);
                    App.SaveInJournal("Maximum equity already reached for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -32:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("InvalidData"), true);
                    App.SaveInJournal("Invalid Data for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -33:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("InvalidAmount"), true);
                    App.SaveInJournal("Cannot place order, invalid Amount for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -31:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("InvalidItem"), true);
                    App.SaveInJournal("Cannot make delivery, Invalid Item for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -11:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("IsPended"), true);
                    App.SaveInJournal("Position is Pended for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                case -10:
                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("PositionIsClosed"), true);
                    App.SaveInJournal("Position is closed for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                    break;
                // Only a positive id reaches the branches below. For example, id 0 or -7 skips
                // both the toast and the journal without any notice.
                default:
                    if (id > 0)
                    {
                        if(BuySell == 2)
                        {
                            // Index 7 is read only on this path, so pending replies must carry at
                            // least eight entries. This break leaves the whole switch, so a
                            // delivery reply never creates a pending order.
                            if (ProcessParameters[7] == "DeliveryFromMobileLite")
                            {
                                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("DeliveryOrderSent"), false);
                                App.SaveInJournal("Delivery order has been sent for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                                break;
                            }
                            
                            // The reply carries no price, so the order is built with "Market"
                            // placeholders and an empty managed ticket id. The time comes from
                            // index 2, the amount from index 3, the side from index 4 and the
                            // symbol from index 6.
                            PendingOrder NewPending = new PendingOrder();
                            NewPending.Id = id;
                            NewPending.ManagedTktid = "";
                            NewPending.Symbol = Int64.Parse(ProcessParameters[6]);
                            NewPending.Time = ProcessParameters[2];
                            // With no format provider given, decimal.Parse uses the current
                            // culture's decimal and group separators.
                            NewPending.Amount = decimal.Parse(ProcessParameters[3], System.Globalization.NumberStyles.Float);
                            NewPending.BuySell = Int64.Parse(ProcessParameters[4]);
                            NewPending.TransType = "Market Order";
                            NewPending.FormattedOpenPrice = "Market";
                            NewPending.FormattedCurrentAndOpenPrice = "Market";
                            App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Order") + " #" + id + " " + Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("IsPlaced"), false);
                            App.SaveInJournal("Order #" + id + " is placed for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);

                            // Only the buffer insertion is posted to the main thread. The toast
                            // and journal entry have already run on the calling thread, so the
                            // user can see the message before the order appears in the list.
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                VertexAppManager.Instance.DataBuffer.PendingOrdersBuffer.Add(NewPending);
                            });
                        }
                        else
                        {
                            // The amount the client asked for is read from index 4 of
                            // ClientService.CurrentClientRequest. The result is only meaningful
                            // while that request is still the one this reply answers.
                            decimal newEq = decimal.Parse(VertexAppManager.Instance.ClientService.CurrentClientRequest.ParameterList[4], System.Globalization.NumberStyles.Float);
                            decimal amount = decimal.Parse(ProcessParameters[3], System.Globalization.NumberStyles.Float);

                            // Example: the request asked for 10 and the reply reports 4, so 10 > 4
                            // and the holding-limit message shows 4. If both are 10, the plain
                            // "executed" message is shown instead.
                            if (newEq > amount)
                            {
                                // signOption stays empty for any side other than "1" or "-1",
                                // which leaves a blank word at the start of the bracketed text.
                                string signOption = "";
                                if (ProcessParameters[4] == "1")
                                {
                                    signOption = "Buy";
                                }
                                if (ProcessParameters[4] == "-1")
                                {
                                    signOption = "Sell";
                                }

                                MWSymbol symb;
                                // The symbol lookup only adds the unit description. If the symbol
                                // is not in SymbolsBuffer, the same message is shown without that
                                // unit.
                                if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(ProcessParameters[6]), out symb))
                                {
                                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("HoldigMaxEquity") + ", Order #" + ProcessParameters[0] + " [" + signOption + " " + amount + " " + symb.AmountUnitDescription + "]" + Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Excuted"), false);
                                    App.SaveInJournal("Holding Max quantity reached, Order #" + ProcessParameters[0] + " [" + signOption + " " + amount + " " + symb.AmountUnitDescription + "] excuted for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                                }
                                else
                                {
                                    App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("HoldigMaxEquity") + ", Order #" + ProcessParameters[0] + " [" + signOption + " " + amount + "]" + Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Excuted"), false);
                                    App.SaveInJournal("Holding Max quantity reached, Order #" + ProcessParameters[0] + " [" + signOption + " " + amount + "] excuted for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                                }
                            }
                            else
                            {
                                // Neither non-pending branch changes a buffer; both only report
                                // the executed order number taken from index 0.
                                App.ToastMSG(Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("Positions") + " #" + ProcessParameters[0] + " " + Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue("WasExecuted"), false);
                                App.SaveInJournal("Position #" + ProcessParameters[0] + " was executed for " + VertexAppManager.Instance.LoginViewModel.UserInfo.Username + ": " + VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID);
                            }

                        }
                    }
                    break;
            }
        }
    }
}
