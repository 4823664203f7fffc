/*
 * Reports the outcome of a delivery request to the user. The first parameter is either a positive
 * order number, shown as a delivered toast, or a non-positive status code. Each such code becomes
 * a localized error toast plus a journal entry naming the current username and account id. Zero
 * and codes without a case produce no message. Parsing or indexing failures are caught and passed
 * to TrackError, so a malformed message never escapes the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    
    class HandleDeliveryOrder : ServerResult
    {
       
        /// <summary>
        /// Returns null instead of a task; this handler does all its work in DoAction.
        /// </summary>
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            try
            {

                // Positive values are order numbers. For example "42" gives a toast of the
                // DeliveryOrder text, " #42 " and the IsDeliver text, with false as the second
                // ToastMSG argument; the error toasts below pass true there.
                if (long.Parse(ProcessParameters[0]) > 0)
                {
                    App.ToastMSG(" " + LocalizationResourceManager.Current.GetValue("DeliveryOrder") + " #" + ProcessParameters[0] + " " + LocalizationResourceManager.Current.GetValue("IsDeliver"), false, false);
                }
                else
                {
                    // Reached only for zero or negative values, since the parse above already
                    // succeeded on the same string.
                    long OrderPlaceStatus = long.Parse(ProcessParameters[0]);
                    // Each listed code shows its localized message and writes an English journal
                    // line with the logged-in username and account id. For example -52 shows the
                    // QuantityReached text and logs that the maximum holding quantity was reached.
                    // Codes not listed, such as -3 or 0, fall through silently.
                    switch (OrderPlaceStatus)
                    {
                        case -2: App.ToastMSG(LocalizationResourceManager.Current.GetValue("NoEnoughMoney"), true, false);
                            // The journal line reads LoginViewModel.UserInfo after the toast call.
                            // If that chain is not set, the resulting exception goes to the catch
                            // below and the toast has already been issued.
                            App.SaveInJournal($"Not enough Money to take new trades for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -1: App.ToastMSG(LocalizationResourceManager.Current.GetValue("AccountIsDeleted"), true, false);
                            App.SaveInJournal($"Account is deleted for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -5: App.ToastMSG(LocalizationResourceManager.Current.GetValue("TradeIsClose"), true, false);
                                 App.SaveInJournal($"Trading Is Closed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -50: App.ToastMSG(LocalizationResourceManager.Current.GetValue("MarketConditionViolated"), true, false);
                            App.SaveInJournal($"Cannot place order, market Condition Violated for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -51: App.ToastMSG(LocalizationResourceManager.Current.GetValue("BadConnection"), true, false);
                            App.SaveInJournal($"Disconnected due to bad connection for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -52: App.ToastMSG(LocalizationResourceManager.Current.GetValue("QuantityReached"), true, false);
                            App.SaveInJournal($"Maximum holding quantity already reached for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -53: App.ToastMSG(LocalizationResourceManager.Current.GetValue("EquityReached"), true, false);
                            App.SaveInJournal($"Maximum equity already reached for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -32: App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidData"), true, false);
                            App.SaveInJournal($"Invalid Data for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -33: App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidAmount"), true, false);
                            App.SaveInJournal($"Cannot place order, invalid Amount for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -31: App.ToastMSG(LocalizationResourceManager.Current.GetValue("InvalidItem"), true, false);
                            App.SaveInJournal($"Cannot make delivery, Invalid Item for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -11: App.ToastMSG(LocalizationResourceManager.Current.GetValue("PossitionPending"), true, false);
                            App.SaveInJournal($"Position is Pended for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;
                        case -10: App.ToastMSG(LocalizationResourceManager.Current.GetValue("PositionIsClosed"), true, false);
                            App.SaveInJournal($"Position is closed for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}"); break;

                    }
                }

            }
            catch (Exception Ex)
            {
                // Any exception is reported here rather than rethrown, including one from a
                // missing first parameter or non-numeric text.
                VertexAppManager.Instance.TrackError(Ex);
            }

        }
    }
}
