/*
 * Rebuilds the history-analytics buffer from server rows. The buffer is cleared, then each row is
 * split on "R,@", parsed into an AccountHistory, and kept only if its type is "L". Numeric fields
 * use TryParse, so unparsable values become zero, but the ticket uses long.Parse. One try wraps
 * the whole loop: the first failing row stops all later rows, rows already added stay, and the
 * error goes to TrackError.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using GarmeNix.Responses;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Drawing;
using Color = System.Drawing.Color;

namespace GarmeNix.ServerMessages
{
    class HandleAccountAnalytics : ServerResult
    {
        public void DoAction(List<string> ProcessParameters)
        {
            // The clear runs before the try, so a reply that fails on its first row still leaves
            // the buffer empty.
            VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Clear();
            try
            {
                foreach (string item in ProcessParameters)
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
                    // Commission is forced to be zero or negative whatever sign the server sends:
                    // 2.5 and -2.5 both become -2.5.
                    commission = Math.Abs(commission) * -1;
                    history.Commission = commission.ToString();

                    // Interest is kept as raw text here and parsed again below for the profit sum.
                    history.Interest = data[11];

                    decimal Interest = 0;
                    decimal.TryParse(data[11], out Interest);

                    // For these types field 14 is a status code, not a profit. "5" or "15" marks
                    // the row done against the ticket in field 13, and "-3" or "-2" marks it
                    // cancelled. Both clear HasPL, while other codes leave HasPL true with no
                    // formatted text.
                    if (history.Type == "SL/TP" || history.Type == "SS" || history.Type == "BS" || history.Type == "BL" || history.Type == "SL")
                    {
                        if (data[14] == "5" || data[14] == "15")

                        {
                            history.OpenTicket = data[13];
                            history.FormattedProfitLoss = "Done-" + history.OpenTicket;
                            history.HasPL = false;
                        }
                        if (data[14] == "-3" || data[14] == "-2")
                        {
                            history.OpenTicket = "";
                            history.FormattedProfitLoss = "Cancelled";
                            history.HasPL = false;

                        }
                        history.OpenAndClosePrice = "";
                    }
                    else
                    {
                        // Here field 14 is the profit. Under ON_CLOSE_TYPE, commission and
                        // interest are folded in, so 100 + (-2.5) + 1 = 98.5; otherwise the raw
                        // 100 is kept. Unlike the history handler, no FormattedProfitLoss is set.
                        if (data[14] != "")
                        {
                            decimal tem = 0;
                            decimal.TryParse(data[14], out tem);
                            if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE)
                            {
                                history.ProfitLoss = tem;
                                history.ProfitLoss = history.ProfitLoss + commission + Interest;
                            }
                            else
                            {
                                history.ProfitLoss = tem;
                            }
                        }
                        history.OpenTicket = data[20];
                    }
                    history.SymbolName = data[15];

                    // An "L" row without a symbol name borrows it from the open position that
                    // matches its open ticket; an exception here ends the whole loop like any
                    // other.
                    if (history.Type == "L" & history.SymbolName == "")
                    {
                        OpenPosition close = VertexAppManager.Instance.DataBuffer.GetOpenPosition(history.OpenTicket);
                        history.SymbolName = close.SymbolName;
                    }
                    history.Method = data[16];

                    history.Note = data[17];
                    history.Type = data[2];
                    // Only "L" rows are stored; every other row is parsed and then dropped.
                    if (history.Type == "L")
                    {
                        VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Add(history);
                    }

                    continue;
                }
            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
            }
        }

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
    }
}
