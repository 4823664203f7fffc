/*
 * Updates the IsUsed flag of cached symbols from each "R,@" record, where field 0 is the symbol id
 * and field 5 the flag. It then makes sure the chart page is not left on a symbol that has become
 * unused. In that case the chart switches to the first used type-1 symbol, preferring displayed
 * ones. If no symbol is in use, the chart tab is replaced with a new WebChartPage; page changes
 * are queued on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Responses;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
    class HandleRefreshIsUsedRequest : ServerResult
    {
        /// <summary>
        /// This instance field is reused for every record, so after DoAction it holds only the last
        /// record's fields.
        /// </summary>
        string[] symbolData;
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            foreach (string symbol in ProcessParameters)
            {
                symbolData = symbol.Split(new[] { "R,@" }, StringSplitOptions.None);

                MWSymbol s;
                // An id missing from SymbolsBuffer leaves s null and the record is skipped; a flag
                // other than "1" marks the symbol unused.
                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(Int64.Parse(symbolData[0]), out s);
                if (s != null)
                    s.IsUsed = symbolData[5] == "1";

            }
            try
            {
                if (VertexAppManager.Instance.WebChartPage == null)
                    return;
                if (VertexAppManager.Instance.WebChartPage.ChartViewModel == null)
                    return;
                if (VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol == null)
                    return;
                if (!VertexAppManager.Instance.WebChartPage.ChartViewModel.Symbol.IsUsed)
                {

                    MWSymbol sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsDisplay == true && x.IsUsed);
                    if (sym == null)
                    {
                        sym = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.FirstOrDefault(x => x.Type == 1 && x.IsUsed);
                    }
                    if (sym == null)
                    {
                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            VertexAppManager.Instance.WebChartPage = null;
                            // The old page reference is cleared before MainPage's second child is
                            // replaced.
                            VertexAppManager.Instance.MainPage.Children[1] = new WebChartPage();
                        });
                    }
                    else
                    {
                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            VertexAppManager.Instance.WebChartPage.SetSymbol(sym, true);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Only errors raised before the main-thread work is queued reach this handler; the
                // queued actions run later, outside this try.
                VertexAppManager.Instance.TrackError(ex);
            }

        }
    }
}
