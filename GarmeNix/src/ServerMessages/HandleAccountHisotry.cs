/*
 * Rebuilds the history page from server rows. Each row is split on "R,@" and parsed into an
 * AccountHistory inside its own try, so a bad row is logged while the rest continue. Rows of type
 * "N" are dropped, and the rest are gathered, wrapped in an ObservableCollection and given to the
 * history view model if one exists. The loading dialog then closes. An outer try catches failures
 * while building or publishing the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using GarmeNix.Responses;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Helpers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Color = System.Drawing.Color;

namespace GarmeNix.ServerMessages
{
    class HandleAccountHisotry : ServerResult
    {
        public void DoAction(List<string> ProcessParameters)
        {
            try
            {
                // Rows gather here so the page is handed one finished collection instead of items
                // added one at a time.
                List<AccountHistory> TemporaryHistoryCollection = new List<AccountHistory>();
                foreach (string item in ProcessParameters)
                {
                    try
                    {
                    Color PLColor;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (Application.Current.UserAppTheme == OSAppTheme.Dark || (Application.Current.UserAppTheme == OSAppTheme.Unspecified && AppInfo.RequestedTheme == AppTheme.Dark))
                        {
                            PLColor = Color.White;
                        }
                        else

                            PLColor = Color.Black;
                    });
                    string[] data = item.Split(new string[] { "R,@" }, StringSplitOptions.None);
                    AccountHistory history = new AccountHistory();
                    history.HasPL = true;
                    // long.Parse throws on a bad ticket. That row is then logged and skipped.
                    history.Ticket = long.Parse(data[0]);
                    history.DateTime = data[1];
                    decimal SL = 0;
                    decimal.TryParse(data[7], out SL);
                    history.OpenSl = SL;

                    history.Type = data[2];
                    long id = 0;
                    long.TryParse(data[3], out id);
                    history.SymbolId = id;

                    decimal Amount = 0;
                    decimal.TryParse(data[4], out Amount);
                    history.Amount = Amount;

                    history.BuySell = data[5];
                    history.OpenTime = data[6];


                    decimal TP = 0;
                    decimal.TryParse(data[8], out TP);
                    history.CloseTp = TP;

                    decimal bal = 0;
                    decimal.TryParse(data[9], out bal);
                    history.DpWdAj = bal;
                    decimal commission = 0;
                    decimal.TryParse(data[10], out commission);
                    // Commission is made zero or negative whatever its sign, so 2.5 and -2.5 both
                    // give -2.5, stored as text.
                    commission = Math.Abs(commission) * -1;
                    history.Commission = commission.ToString();
                    history.Interest = data[11];

                    decimal Interest = 0;
                    decimal.TryParse(data[11], out Interest);

                    // For these types field 14 is a status code, not a profit. "5" or "15" shows
                    // the localized Done text, "-" and the ticket from field 13. "-3", "-2", "-52"
                    // and "-4" show the localized cancelled text with an empty ticket. Both
                    // branches clear HasPL.
                    if (history.Type == "SL/TP" || history.Type == "SS" || history.Type == "BS" || history.Type == "BL" || history.Type == "SL")
                    {
                        if (data[14] == "5" || data[14] == "15")

                        {
                            history.OpenTicket = data[13];
                            history.FormattedProfitLoss = LocalizationResourceManager.Current.GetValue("Done") + "-" + history.OpenTicket;
                            history.HasPL = false;
                        }
                        if (data[14] == "-3" || data[14] == "-2" || data[14] == "-52" || data[14] == "-4")
                        {
                            history.OpenTicket = "";
                            history.FormattedProfitLoss = LocalizationResourceManager.Current.GetValue("CancelledHistory");
                            history.HasPL = false;
                            // "-52" also seeds Note, and the note merge below keeps and extends
                            // it.
                            if (data[14] == "-52")
                            {
                                history.Note = "Cancelled-Max Quantity";
                            }

                        }
                        history.OpenAndClosePrice = "";
                    }
                    else
                    {
                        // Field 14 is the profit: an empty field leaves both profit properties
                        // unset, and an unparsable one gives 0. Under ON_CLOSE_TYPE, commission
                        // and interest are added, so 1234 + (-2.5) + 1 = 1232.5, shown as
                        // "1,232.50" with the current culture's separators.
                        if (data[14] != "")
                        {
                            decimal tem = 0;
                            decimal.TryParse(data[14], out tem);
                            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE)
                            {
                                history.ProfitLoss = tem;
                                history.ProfitLoss = history.ProfitLoss + commission + Interest;
                                history.FormattedProfitLoss = history.ProfitLoss.ToString("#,##0.00");
                            }
                            else
                            {
                                history.ProfitLoss = tem;
                                history.FormattedProfitLoss = history.ProfitLoss.ToString("#,##0.00");
                            }
                        }
                        // These rows need at least 21 fields; a shorter row throws here and is
                        // skipped by the row catch.
                        history.OpenTicket = data[20];
                    }
                    history.SymbolName = data[15];

                    // A closing "L" row without a symbol name takes it from the open position with
                    // the same open ticket; an exception here skips only this row.
                    if (history.Type == "L" & history.SymbolName == "")
                    {
                        OpenPosition close = VertexAppManager.Instance.DataBuffer.GetOpenPosition(history.OpenTicket);

                        history.SymbolName = close.SymbolName;
                    }
                    history.Method = data[16];
                    // An empty Note takes field 17; otherwise a non-empty field 17 is appended
                    // after "//", e.g. "Cancelled-Max Quantity//text".
                    if (history.Note == "")
                    {
                        history.Note = data[17];
                    }
                    else
                    { if (data[17] != "") { history.Note = history.Note + "//" + data[17]; } }
                    history.Type = data[2];
                    // Every type except "N" is kept, unlike the analytics handler, which keeps
                    // only "L".
                    if (history.Type != "N")
                    {
                        TemporaryHistoryCollection.Add(history);
                    }

                    continue;
                    }
                    catch (Exception rowEx)
                    {
                        VertexAppManager.Instance.TrackError(rowEx);
                    }
                }
                ObservableCollection<AccountHistory> CompanyCollection = new ObservableCollection<AccountHistory>(TemporaryHistoryCollection);
                // Without a history view model the parsed rows are discarded, but the loading
                // dialog below is still closed.
                if (VertexAppManager.Instance.HistoryPageViewModel != null)
                {
                    // The old collection is emptied before the property points to the new one, so
                    // anything still holding the old instance sees no rows.
                    VertexAppManager.Instance.HistoryPageViewModel.History.Clear();
                    VertexAppManager.Instance.HistoryPageViewModel.History = CompanyCollection;
                    VertexAppManager.Instance.HistoryPageViewModel.IsDisplayListEmpty = false;
                    // After each load the date-time picker is turned off if it was on.
                    if (VertexAppManager.Instance.HistoryPageViewModel.IsDateTimePickerEnabled)
                    {
                        VertexAppManager.Instance.HistoryPageViewModel.IsDateTimePickerEnabled = false;
                    }

                }
                // Bad rows are skipped above. Only if updating the page throws is the loading
                // dialog left open.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
    }


}
