/*
 * Applies per-client symbol settings from the server, but only when parameter 0 equals the current
 * account's client id. Parameter 1 is a comma list of records, each ComplementStep fields long and
 * starting with a symbol id. Symbols found in SymbolsBuffer get new spread, offsets, commission,
 * deal limits, binary settings, margin and visibility. The chart's symbol is then set again, or
 * replaced when it has become hidden, and the market watch is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleChangeClinetParamResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            if (long.Parse(ProcessParameters[0]) != VertexAppManager.Instance.DataBuffer.CurrentAccount.ClientId)
                return;
            // array and array2 hold the same split values.
            string[] array = ProcessParameters[1].Split(',');
            var array2 = new List<string>(ProcessParameters[1].Split(','));

            // i points at the start of each record, and fields up to i+14 are read from it; the
            // loop condition leaves out the last element.
            for (int i = 0; i < array.Length - 1; i += VertexAppManager.Instance.DataBuffer.ComplementStep)            // each symbol we related to this client
            {
                // Symbol ids not in the buffer are skipped without parsing the rest of their
                // record.
                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(array2[i]), out MWSymbol clientSymbol);
                if (clientSymbol != null)
                {
                    clientSymbol.Spread = array[i + 1];
                    // An empty spread sets OffsetType "1"; any other value sets "2".
                    if (clientSymbol.Spread == "")
                        clientSymbol.OffsetType = "1";
                    else
                        clientSymbol.OffsetType = "2";
                    clientSymbol.SourcePlus = decimal.Parse(array[i + 2], System.Globalization.CultureInfo.InvariantCulture);
                    clientSymbol.LimitOffset = decimal.Parse(array[i + 3], System.Globalization.CultureInfo.InvariantCulture);
                    clientSymbol.StopOffset = decimal.Parse(array[i + 4], System.Globalization.CultureInfo.InvariantCulture);
                    // The offsets are scaled by 10 to the PipLocation; for example, a LimitOffset
                    // of 0.0005 with PipLocation 4 gives 5.
                    clientSymbol.LimitOffsetValue = clientSymbol.LimitOffset * (decimal)Math.Pow(10, clientSymbol.PipLocation);
                    clientSymbol.StopOffsetValue = clientSymbol.StopOffset * (decimal)Math.Pow(10, clientSymbol.PipLocation);
                    clientSymbol.Commission = decimal.Parse(array[i + 5], System.Globalization.CultureInfo.InvariantCulture);
                    clientSymbol.MaxAmountPerDeal = decimal.Parse(array[i + 6], System.Globalization.CultureInfo.InvariantCulture);
                    clientSymbol.MinAmountPerDeal = decimal.Parse(array[i + 7], System.Globalization.CultureInfo.InvariantCulture);
                    // A zero minimum becomes 0.1.
                    if (clientSymbol.MinAmountPerDeal == 0)
                        clientSymbol.MinAmountPerDeal = 0.1m;
                    // PriceOffset and SpreadDifference are both parsed from field 8.
                    clientSymbol.PriceOffset = decimal.Parse(array[i + 8], System.Globalization.CultureInfo.InvariantCulture);
                    clientSymbol.SpreadDifference = decimal.Parse(array[i + 8], System.Globalization.CultureInfo.InvariantCulture);
                    clientSymbol.BinaryPayout = array[i + 9];
                    clientSymbol.BinaryPeriod = array[i + 10];
                    clientSymbol.InitialMargin = array[i + 11];
                    // Field 12 is not read.
                    clientSymbol.MaxQuantity = array[i + 13];
                    clientSymbol.IsVisible = (array2[i + 14] == "1");
                }
            }
            // A hidden chart symbol is replaced by the first type-1 used symbol that is displayed
            // and visible, then visible only, then merely used.
            if (VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol != null && !VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol.IsVisible)
            {
                MWSymbol selectedSymbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsDisplay && x.IsUsed && x.IsVisible);
                if (selectedSymbol == null)
                    selectedSymbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsVisible && x.IsUsed);
                if (selectedSymbol == null)
                    selectedSymbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsUsed);
                VertexAppManager.Instance.WebChartPage.SetSymbol(selectedSymbol, true);
            }
            else
            {
                VertexAppManager.Instance.WebChartPage.SetSymbol(VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol, true);
            }

            VertexAppManager.Instance.QuotePage.BuildMW();
        }

        
    }
}
