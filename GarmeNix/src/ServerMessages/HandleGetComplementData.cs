/*
 * Applies a complement-data message to the current account and to the symbols already in
 * SymbolsBuffer. Account flags come from fixed parameter positions, and parameter 7 holds a flat
 * comma list of per-symbol records. Each record's settings are copied onto its matching symbol,
 * and the private helpers then recalculate that symbol's spread-adjusted bid and ask. Afterwards
 * the chart page may switch to another symbol, the account summary and open positions are
 * requested, and the symbol buffer is saved in the background. A bad symbol record is reported and
 * skipped without stopping the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    
    class HandleGetComplementData : ServerResult
    {
        
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            // Record width in parameter 7 defaults to 15 fields, the count the loop reads at
            // offsets 0 to 14. It is replaced only when the message carries a twelfth parameter.
            VertexAppManager.Instance.DataBuffer.ComplementStep = 15;
            // Margin is parsed with the invariant culture. Indices 6, 8 and 9 are flags that are
            // true only for "1", and index 10 is cast straight to CommCalTypeEnum.
            VertexAppManager.Instance.DataBuffer.CurrentAccount.Margin = decimal.Parse(ProcessParameters[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);

            VertexAppManager.Instance.DataBuffer.CurrentAccount.Liquidated = ProcessParameters[6] == "1";
            VertexAppManager.Instance.DataBuffer.CurrentAccount.EnableHedging = ProcessParameters[8] == "1";
            VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount = ProcessParameters[9] == "1";
            VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType = (GarmeNix.Responses.Account.CommCalTypeEnum)long.Parse(ProcessParameters[10]);
            if (VertexAppManager.Instance.QuoteViewModel != null)
                VertexAppManager.Instance.QuoteViewModel.IsDrawerOpen = false;
            if (ProcessParameters.Count == 12)
            {
                VertexAppManager.Instance.DataBuffer.ComplementStep = int.Parse(ProcessParameters[11]);
            }

            List<MWSymbol> UpdatedSymbols = new List<MWSymbol>();

            string[] Params = ProcessParameters[7].Split(new string[] { "," }, StringSplitOptions.None);

            // The start index must be below the last element, so the empty element left by a
            // trailing comma never starts a record. For example, 31 elements (two 15-field records
            // plus one empty) run i = 0 and 15 and stop at 30.
            for (int i = 0; i < Params.Length - 1; i += VertexAppManager.Instance.DataBuffer.ComplementStep)
            {
                try
                {
                    MWSymbol sym = new MWSymbol();
                    MWSymbol refSym = new MWSymbol();
                    // Matches by key with a linear scan. An unknown id yields the default pair,
                    // whose Value is null, so the record is skipped without error.
                    sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.FirstOrDefault(x => x.Key == long.Parse(Params[i])).Value;
                    if (sym != null)
                    {
                        sym.Spread = Params[i + 1];
                        // An empty spread is what the price helpers treat as fixed and is recorded
                        // as OffsetType "1". Any other text is the float spread in pips and gives
                        // OffsetType "2".
                        if (sym.Spread == "")
                            sym.OffsetType = "1";
                        else
                            sym.OffsetType = "2";

                        sym.SourcePlus = decimal.Parse(Params[i + 2], System.Globalization.CultureInfo.InvariantCulture);

                        sym.LimitOffset = decimal.Parse(Params[i + 3], System.Globalization.CultureInfo.InvariantCulture);

                        sym.StopOffset = decimal.Parse(Params[i + 4], System.Globalization.CultureInfo.InvariantCulture);

                        // Offsets are in pips and converted to price units; with PipLocation -4, a
                        // limit offset of 5 becomes 0.0005.
                        sym.LimitOffsetValue = sym.LimitOffset * (decimal)Math.Pow(10, sym.PipLocation);
                        sym.StopOffsetValue = sym.StopOffset * (decimal)Math.Pow(10, sym.PipLocation);

                        sym.Commission = decimal.Parse(Params[i + 5], System.Globalization.CultureInfo.InvariantCulture);
                        sym.MaxAmountPerDeal = decimal.Parse(Params[i + 6], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        sym.MinAmountPerDeal = decimal.Parse(Params[i + 7], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        if (sym.MinAmountPerDeal == 0)
                        {
                            sym.MinAmountPerDeal = 0.1m;
                        }
                        // PriceOffset and SpreadDifference are both read from field 8.
                        // SpreadDifference is the pip shift the helpers add to both prices.
                        sym.PriceOffset = decimal.Parse(Params[i + 8], System.Globalization.CultureInfo.InvariantCulture);
                        sym.SpreadDifference = decimal.Parse(Params[i + 8], System.Globalization.CultureInfo.InvariantCulture);
                        sym.BinaryPayout = Params[i + 9];
                        sym.BinaryPeriod = Params[i + 10];
                        sym.InitialMargin = Params[i + 11];

                        // When field 12 is anything but "1", the margin text is marked as a
                        // percentage, so "5" becomes "%5".
                        if (Params[i + 12] != "1")
                            sym.InitialMargin = "%" + sym.InitialMargin;

                        sym.MaxQuantity = Params[i + 13];

                        sym.IsVisible = Params[i + 14] == "1";

                        // On a missing reference id, TryGetValue leaves refSym null, so
                        // ReferenceSymbol is cleared rather than kept.
                        VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue((long)sym.RefSymbol, out refSym);
                        sym.ReferenceSymbol = refSym;

                        // Both helpers read the Spread, SourcePlus, SpreadDifference and
                        // PipLocation just set. The displayed spread is the gap in whole pips: ask
                        // 1.2001 and bid 1.1998 at PipLocation -4 give 0.0003 × 10000 = 3.
                        sym.BidWithSpread = CalculatBidkWithSpread(sym);
                        sym.AskWithSpread = CalculateAskWithSpread(sym);
                        double toBePow = Math.Pow(10, Math.Abs(sym.PipLocation));
                        var pipSpreadCalc = ((sym.AskWithSpread - sym.BidWithSpread) * (decimal)toBePow);
                        sym.PriceSpread = (Math.Round(pipSpreadCalc)).ToString();
                        sym.AskColor = Xamarin.Forms.Color.Gray;
                        sym.BidColor = Xamarin.Forms.Color.Gray;
                    }
                }
                catch (Exception ex)
                {
                    // The report carries the symbol id and the raw spread, source plus, commission
                    // and price offset fields; the loop then continues with the next record.
                    var myex = new Exception(ex.Message + "symbol ID:" + Params[i] + "--source plus:" + Params[i + 2] + "--spdread:" + Params[i + 1] + "--Commission:" + Params[i + 5] + "---price Offset:" + Params[i + 8]);
                    VertexAppManager.Instance.TrackError(myex);
                }

            }

            if (VertexAppManager.Instance.WebChartPage != null)
            {
                // When the chart's symbol has become hidden, the first type 1 symbol that is
                // displayed, used and visible is chosen. Failing that, the first visible and used
                // one is taken, and then the first one that is merely used.
                if (VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol != null && !VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol.IsVisible)  // change symbol if not visible anymore
                {
                    MWSymbol sym;
                    sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsDisplay && x.IsUsed && x.IsVisible);
                    if(sym == null)
                        sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsVisible && x.IsUsed);
                    if( sym == null)
                        sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsUsed);
                    VertexAppManager.Instance.WebChartPage.SetSymbol(sym, true);
                }
                else if (VertexAppManager.Instance.WebChartPage.ChartSymbol != null)// change symbol if not visible anymore
                {
                    MWSymbol sym;
                    VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(VertexAppManager.Instance.WebChartPage.ChartSymbol.Id, out sym);
                    if (sym != null && sym.Name == VertexAppManager.Instance.WebChartPage.SymbolName)
                    {
                        VertexAppManager.Instance.WebChartPage.SetSymbol(VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol, true);
                    }
                    else
                    {
                        sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsDisplay && x.IsUsed && x.IsVisible);
                        if (sym == null)
                            sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsVisible && x.IsUsed);
                        if (sym == null)
                            sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsUsed);
                        VertexAppManager.Instance.WebChartPage.SetSymbol(sym, true);
                    }
                }
            }

            // Both requests are sent only after the symbol settings above are in place.
            VertexAppManager.Instance.ClientService.GetAccountSummary();
            VertexAppManager.Instance.ClientService.GetOpenPositions();

            // Runs on a thread-pool thread and serializes the whole SymbolsBuffer while the caller
            // continues; any failure while saving is swallowed.
            Task.Run(() =>
           {
               // Save ComplementDataSymbols in prefrences to loaded it next time if no internet connection
               try
               {
                   string Serialized = Newtonsoft.Json.JsonConvert.SerializeObject(VertexAppManager.Instance.DataBuffer.SymbolsBuffer);
                   App.SavePreferences("symbolsList", Serialized);
                   SqliteDB.Settings setting = VertexAppManager.Instance.DBConn.GetSetting("SymbolsList");
                   // Inserts the setting when none exists; if that insert throws, an update with
                   // the same name and value is tried instead. An existing row is simply updated.
                   if (setting == null)
                   {
                       try
                       {
                           VertexAppManager.Instance.DBConn.db.Insert(new SqliteDB.Settings() { Name = "SymbolsList", Value = Serialized });
                       }
                       catch (Exception ex)
                       {
                           setting = new SqliteDB.Settings();
                           setting.Name = "SymbolsList";
                           setting.Value = Serialized;
                           VertexAppManager.Instance.DBConn.db.Update(setting);
                       }
                   }
                   else
                   {
                       setting.Value = Serialized;
                       VertexAppManager.Instance.DBConn.db.Update(setting);
                   }
                   VertexAppManager.Instance.DBConn.db.Commit();
               }
               catch (Exception ex) { }
           });

        }

        /// <summary>
        /// Calculate Bid with Spread
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private decimal CalculatBidkWithSpread(MWSymbol symbol)
        {
            // Rounding uses the absolute pip location as decimal places, while Pips uses the
            // signed value. With PipLocation -4, prices round to 4 places and one pip is 0.0001.
            int PipeLocationFlag = Math.Abs(symbol.PipLocation);

            // exception for symbol id 1
            if (symbol.Id == 1)
            {
                return 1;
            }

            if (symbol.Spread == "") // Fixed Spread
            {
                // With SpreadType 1 the rounded source bid is shifted by SpreadDifference pips.
                // Otherwise the bid moves down by SourcePlus/2 + 0.1, rounded away from zero, and
                // gains a tenth of a pip before the final rounding. Example at PipLocation -4 with
                // bid 1.2000, SourcePlus 3 and SpreadDifference 0: 1.6 rounds to 2, giving
                // 1.19981, which rounds to 1.1998.
                if (symbol.SpreadType == 1) // special spread type
                {
                    return Math.Round(symbol.Bid, PipeLocationFlag, MidpointRounding.AwayFromZero) + symbol.SpreadDifference * Pips(1, symbol);
                }
                else//regular
                    return Math.Round(symbol.Bid - Math.Round((symbol.SourcePlus / 2.0m + 0.1m), 0, MidpointRounding.AwayFromZero) * Pips(1, symbol) + symbol.SpreadDifference * Pips(1, symbol) + 1 * Pips(.1m, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
            }
            else // Float Spread
            {
                // For a float spread, SpreadType 1 shifts the bid only by SpreadDifference.
                // Otherwise the bid is the rounded midpoint minus the larger half of the spread,
                // so with mid 1.2002 and spread 5 it sits 3 pips down at 1.1999.
                if (symbol.SpreadType == 1) // special spread type
                {
                    return Math.Round(symbol.Bid + symbol.SpreadDifference * Pips(1, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
                }
                else//regular
                    return Math.Round(Math.Round((symbol.Ask + symbol.Bid) / 2, Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero) - (int.Parse(symbol.Spread) - (int.Parse(symbol.Spread) / 2)) * Pips(1, symbol) + symbol.SpreadDifference * Pips(1, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
            }
        }

        private decimal Pips(decimal val, MWSymbol symbol)
        {
            // Converts a pip count to price units: with PipLocation -4, Pips(1) is 0.0001 and
            // Pips(0.1m) is 0.00001.
            return val * (decimal)Math.Pow(10, symbol.PipLocation);
        }
        /// <summary>
        /// Calculate Ask with Spread
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private decimal CalculateAskWithSpread(MWSymbol symbol)
        {
            // exception for symbol id 1
            if (symbol.Id == 1)
            {
                return 1;
            }

            if (symbol.Spread == "")// Fixed SPread
            {
                // For a fixed spread, SpreadType 1 adds the full SourcePlus to the ask. Otherwise
                // it adds SourcePlus/2, truncated toward zero, plus a tenth of a pip. Ask 1.2000
                // with SourcePlus 3 gives 1.20011, which rounds to 1.2001, three pips above the
                // bid example.
                if (symbol.SpreadType == 1)
                {
                    return Math.Round((symbol.Ask + symbol.SourcePlus * Pips(1, symbol) + symbol.SpreadDifference * Pips(1, symbol)), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
                }
                else
                    return Math.Round((symbol.Ask + (int)(symbol.SourcePlus / 2) * Pips(1, symbol) + symbol.SpreadDifference * Pips(1, symbol) + 1 * Pips(.1m, symbol)), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
            }
            else
            {
                // For a float spread, SpreadType 1 builds the ask from the bid plus the full
                // spread. Otherwise it builds it from the midpoint plus the smaller half, so
                // spread 5 puts it 2 pips above mid 1.2002 at 1.2004, five pips over the bid.
                if (symbol.SpreadType == 1)
                {
                    return Math.Round((symbol.Bid + (long.Parse(symbol.Spread) * Pips(1, symbol)) + (symbol.SpreadDifference * Pips(1, symbol))), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
                }
                else
                    return Math.Round(Math.Round((symbol.Ask + symbol.Bid) / 2, Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero) + (int.Parse(symbol.Spread) / 2) * Pips(1, symbol) + (symbol.SpreadDifference * Pips(1, symbol)), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
            }
        }
    }
}
