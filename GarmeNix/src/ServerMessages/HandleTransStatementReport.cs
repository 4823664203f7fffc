/*
 * Turns each parameter into one AccountHistory statement row and queues it for
 * StatementTransBuffer. Each item is split on the literal "R,@" and read by position: 0 ticket, 1
 * time text, 2 type, 3 symbol id, 4 amount, 5 buy/sell, 7–11 prices, deposit, commission and
 * interest, and 12–14 fields whose meaning depends on the type. The row type decides how the
 * profit/loss is built. Whether the row is kept depends on ReportWithCancelledOrders. Adds are
 * posted to the main thread, so they reach the buffer after this loop has moved on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
namespace GarmeNix.ServerMessages
{
    class HandleTransStatementReport : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;

        }
        public void DoAction(List<string> ProcessParameters)
        {
            foreach (var item in ProcessParameters)
            {
                // Every row reads field 14 in one branch or the other, so each item needs at least
                // 15 fields or indexing throws. TryParse fields fall back to 0 on bad text.
                string[] data = item.Split(new String[] { "R,@" }, StringSplitOptions.None);
                AccountHistory HistoryRow = new AccountHistory();

                HistoryRow.HasPL = true;
                // Parse throws on a non-numeric ticket. Nothing here catches it, so the remaining
                // items are not processed.
                HistoryRow.Ticket = long.Parse(data[0]);
                HistoryRow.DateTime1 = data[1];
                decimal.TryParse(data[7], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal openSl);
                HistoryRow.Type = data[2];
                long.TryParse(data[3], out long symbolId);
                HistoryRow.SymbolId = symbolId;
                HistoryRow.OpenSl = openSl;
                decimal.TryParse(data[4], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal amount);
                HistoryRow.Amount = amount;
                HistoryRow.BuySell = data[5];
                if (data[5] == "1")
                    HistoryRow.BS = "B";
                else
                    HistoryRow.BS = "S";
                decimal.TryParse(data[8], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal closeTp);
                HistoryRow.CloseTp = closeTp;
                decimal.TryParse(data[9], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal dpWdAj);
                HistoryRow.DpWdAj = dpWdAj;
                decimal.TryParse(data[10], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal Comission);
                // Commission is always made non-positive: both 2.5 and -2.5 become -2.5.
                Comission = Math.Abs(Comission) * (-1);
                HistoryRow.Commission = Comission.ToString();
                // Interest is kept as raw text for display and parsed separately for the
                // arithmetic below.
                HistoryRow.Interest = data[11];
                decimal.TryParse(data[11], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal interest);

                if (HistoryRow.Type == "L")
                {
                    HistoryRow.OpenTicket = data[13];
                    // Adds commission and interest to field 12. Example: 100 + (-2.5) + 1.2 =
                    // 98.7. An empty or invalid field 12 makes Parse throw.
                    HistoryRow.FormattedProfitLoss = (decimal.Parse(data[12], System.Globalization.CultureInfo.InvariantCulture) + Comission + interest).ToString();
                    HistoryRow.NetPL = data[12];
                }
                // For order rows, field 14 holds a status. 5 or 15 marks the row done and links it
                // to its opening ticket. -3 or -2 marks it cancelled with an empty OpenTicket. Any
                // other status leaves OpenTicket unassigned.
                if (HistoryRow.Type == "SL/TP" || HistoryRow.Type == "SS" || HistoryRow.Type == "BS" || HistoryRow.Type == "BL" || HistoryRow.Type == "SL")
                {
                    // 5 = close order;15 = open order , both done
                    if (data[14] == "5" || data[14] == "15")
                    {
                        HistoryRow.OpenTicket = data[13];
                        HistoryRow.FormattedProfitLoss = "Done-" + HistoryRow.OpenTicket;
                        HistoryRow.HasPL = false;
                    }
                    if (data[14] == "-3" || data[14] == "-2")
                    {
                        HistoryRow.OpenTicket = "";
                        HistoryRow.FormattedProfitLoss = "Cancelled";
                        HistoryRow.HasPL = false;
                    }
                    HistoryRow.OpenAndClosePrice = "";
                }
                else
                {
                    // For all other types, field 14 is the profit/loss. Under ON_CLOSE_TYPE,
                    // commission and interest are added to it. Example: 50 + (-2.5) + 1.2 = 48.7.
                    if (data[14] != "")
                    {
                        decimal.TryParse(data[14], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal ProfitLoss);
                        if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE)
                        {
                            HistoryRow.ProfitLoss = ProfitLoss;
                            HistoryRow.ProfitLoss = HistoryRow.ProfitLoss + Comission + interest;
                        }
                        else
                            HistoryRow.ProfitLoss = ProfitLoss;

                    }

                    if (HistoryRow.symbol != null)
                    {
                        HistoryRow.SymbolName = HistoryRow.symbol.Name;
                    }
                }
                // WD rows also pass through the branch above; this then sets the display text to
                // the raw field 12.
                if (HistoryRow.Type == "WD")
                {
                    HistoryRow.FormattedProfitLoss = data[12];
                }




                // Rows of type "N" are never added.
                if (HistoryRow.Type != "N" )
                {
                    if (!VertexAppManager.Instance.DataBuffer.ReportWithCancelledOrders)
                    {
                        // Without cancelled orders, order rows with a null or empty OpenTicket are
                        // dropped. That covers cancelled rows and rows whose status was neither
                        // done nor cancelled.
                        if (!((HistoryRow.Type == "BS" || HistoryRow.Type == "SS" || HistoryRow.Type == "BL" || HistoryRow.Type == "SL") && string.IsNullOrEmpty(HistoryRow.OpenTicket)))
                        {
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                       {
                           VertexAppManager.Instance.DataBuffer.StatementTransBuffer.Add(HistoryRow);
                       });
                        }
                    }
                    else
                    {
                        if (HistoryRow.Type == "BS" || HistoryRow.Type == "SS" || HistoryRow.Type == "BL" || HistoryRow.Type == "SL")
                        {
                            // Cancelled rows have "" rather than null here, so only rows with an
                            // unrecognised status take field 13 as their symbol name.
                            if (HistoryRow.OpenTicket == null)
                                HistoryRow.SymbolName = data[13];
                        }
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            VertexAppManager.Instance.DataBuffer.StatementTransBuffer.Add(HistoryRow);
                        });
                    }

                }

            }


        }
    }

}
