/*
 * Applies a single account-history row pushed by the server. DoAction ignores rows for any account
 * other than the selected one and passes the row string to DefineAccHistory. DefineAccHistory
 * splits the string on "R,@" into an AccountHistory and resolves the symbol name. Then, on the
 * main thread, it replaces any buffered row with the same ticket. The new row is added, and the
 * list and totals recalculated, only while the history page exists. Errors go to TrackError; in
 * DefineAccHistory they are sent together with the raw row.
 */
namespace GarmeNix.ServerMessages
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using GarmeNix.Responses;
    using Xamarin.CommunityToolkit.Helpers;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    internal class HandleNewAccountHistoryReflection : ServerResult
    {

        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            try
            {
                // Parameter 1 is the account ID and parameter 2 the row string.
                if (VertexAppManager.Instance.SelectedAccount != long.Parse(ProcessParameters[1]))
                    return;
                var historyString = ProcessParameters[2];
                DefineAccHistory(historyString);
            }
            catch (System.Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }

        }

        /// <summary>
        /// Fields read: 0 ticket, 1 date time, 2 type, 3 symbol ID, 4 amount, 5 buy/sell, 6 open
        /// time, 7 open SL, 8 close TP, 9 DpWdAj, 10 commission, 11 interest, 13 open ticket, 14
        /// status code, profit/loss or note, 15 symbol name, 16 method, 17 note, 20 open ticket.
        /// </summary>
        public void DefineAccHistory(string RowString)
        {
            try
            {
                Color PLColor;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (Application.Current.UserAppTheme == OSAppTheme.Dark || (Application.Current.UserAppTheme == OSAppTheme.Unspecified && AppInfo.RequestedTheme == AppTheme.Dark))
                    {
                        PLColor = System.Drawing.Color.White;
                    }
                    else
                    {
                        PLColor = System.Drawing.Color.Black;
                    }
                });
                var rowSplit = RowString.Split(new string[] { "R,@" }, StringSplitOptions.None);
                var HistoryRow = new AccountHistory();
                HistoryRow.HasPL = true;
                HistoryRow.Ticket = long.Parse(rowSplit[0]);
                HistoryRow.DateTime = rowSplit[1];
                decimal OpenSL;
                // The numeric fields use TryParse with the invariant culture, so an empty or
                // malformed field becomes 0 instead of throwing; only the ticket uses Parse.
                decimal.TryParse(rowSplit[7], NumberStyles.Number, CultureInfo.InvariantCulture, out OpenSL);
                HistoryRow.OpenSl = OpenSL;
                HistoryRow.Type = rowSplit[2];
                long SymbolID;
                long.TryParse(rowSplit[3], out SymbolID);
                HistoryRow.SymbolId = SymbolID;
                decimal Amount;
                decimal.TryParse(rowSplit[4], NumberStyles.Number, CultureInfo.InvariantCulture, out Amount);
                HistoryRow.Amount = Amount;
                HistoryRow.BuySell = rowSplit[5];
                HistoryRow.OpenTime = rowSplit[6];
                decimal closetp;
                decimal.TryParse(rowSplit[8], NumberStyles.Number, CultureInfo.InvariantCulture, out closetp);
                HistoryRow.CloseTp = closetp;
                decimal DpWrawAj;
                decimal.TryParse(rowSplit[9], NumberStyles.Number, CultureInfo.InvariantCulture, out DpWrawAj);
                HistoryRow.DpWdAj = DpWrawAj;
                decimal Commission;
                decimal.TryParse(rowSplit[10], NumberStyles.Number, CultureInfo.InvariantCulture, out Commission);
                // Commission is never positive after this; "2.5" and "-2.5" both become -2.5.
                Commission = Math.Abs(Commission) * -1;
                HistoryRow.Commission = Commission.ToString();
                decimal Interest;
                decimal.TryParse(rowSplit[11], NumberStyles.Number, CultureInfo.InvariantCulture, out Interest);
                HistoryRow.Interest = Interest.ToString();
                MWSymbol tempSymbol;
                // For these types, field 14 is a status code. A code of 5 or 15 marks the order
                // done, linked to the ticket in field 13. A code of -3, -2 or -52 marks it
                // cancelled. Both cases set HasPL false; any other code leaves HasPL true.
                if (HistoryRow.Type == "SL/TP" || HistoryRow.Type == "SS" || HistoryRow.Type == "BS" || HistoryRow.Type == "BL" || HistoryRow.Type == "SL")
                {

                    if (rowSplit[14] == "5" || rowSplit[14] == "15")
                    {
                        HistoryRow.OpenTicket = rowSplit[13];
                        HistoryRow.FormattedProfitLoss = "Done-" + HistoryRow.OpenTicket;
                        HistoryRow.HasPL = false;
                    }
                    if (rowSplit[14] == "-3" || rowSplit[14] == "-2" || rowSplit[14] == "-52")
                    {
                        HistoryRow.OpenTicket = "";
                        HistoryRow.FormattedProfitLoss = LocalizationResourceManager.Current.GetValue("CancelledHistory");
                        HistoryRow.HasPL = false;
                    }
                    HistoryRow.OpenAndClosePrice = "";
                }
                else
                {
                    // For other types, field 14 is the profit or loss, and an empty field leaves
                    // ProfitLoss unset.
                    if (rowSplit[14] != "")
                    {
                        decimal ProfitLoss;
                        decimal.TryParse(rowSplit[14], NumberStyles.Number, CultureInfo.InvariantCulture, out ProfitLoss);
                        // When commission is charged on close, commission and interest are folded
                        // into the profit. For example, 100 with commission -2.5 and interest 1
                        // gives 98.5.
                        if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE)
                        {
                            HistoryRow.ProfitLoss = ProfitLoss;
                            HistoryRow.ProfitLoss = HistoryRow.ProfitLoss + Commission + Interest;
                        }
                        else
                        {
                            HistoryRow.ProfitLoss = ProfitLoss;
                        }


                    }
                    HistoryRow.OpenTicket = rowSplit[20];

                }
                HistoryRow.SymbolName = rowSplit[15];
                // A type "L" row with no symbol name takes the name from the open position with
                // the open ticket.
                if (HistoryRow.Type == "L" & HistoryRow.SymbolName == "")
                {
                    var tempOpenPosition = VertexAppManager.Instance.DataBuffer.GetOpenPosition(HistoryRow.OpenTicket);
                    HistoryRow.SymbolName = tempOpenPosition.SymbolName;
                }
                HistoryRow.Method = rowSplit[16];
                HistoryRow.Type = rowSplit[2];
                // Balance (transaction) rows carry their note in field 14 instead of field 17.
                if (HistoryRow.GeneralType == AccountHistory.Types.TransAction)
                {
                    HistoryRow.Note = rowSplit[14];
                }
                else
                {
                    HistoryRow.Note = rowSplit[17];
                }
                // A buffered symbol's name overrides both field 15 and the open-position name when
                // the symbol ID is known.
                if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(HistoryRow.SymbolId, out tempSymbol))
                {
                    HistoryRow.SymbolName = tempSymbol.Name;
                }

                // Removing by ticket first keeps one row per ticket when the server sends a row
                // again.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var HistoryRowOuter = VertexAppManager.Instance.DataBuffer.GetHitoryRow(HistoryRow.Ticket);
                    if (HistoryRowOuter != null)
                    {
                        VertexAppManager.Instance.DataBuffer.HistoryBuffer.Remove(HistoryRowOuter);
                    }
                    // The row is added only while the history page exists; without the page, the
                    // old row with that ticket is still removed.
                    if (VertexAppManager.Instance.HistoryPage != null)
                    {
                        VertexAppManager.Instance.DataBuffer.HistoryBuffer.Add(HistoryRow);
                        VertexAppManager.Instance.HistoryPage.HistoryListDataSource.Refresh();
                        VertexAppManager.Instance.HistoryPageViewModel.CalcTotalsAfterDelete();
                    }
                });

            }
            catch (Exception ex)
            {
                // The raw row is appended to the message so the failing input can be seen in the
                // tracked error.
                Exception ex1 = new Exception(ex.Message + "RowString:" + RowString);
                VertexAppManager.Instance.TrackError(ex1);
            }
        }

        #endregion
    }
}
