/*
 * Appends close prices from a chart scroll response to a symbol's SimpleChartData series. Symbol
 * id and period are read from the first parameter, split on "-". Each parameter from index 3 on
 * becomes a Model of its index and close value, which is added on the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    
    class HandleGetChartScrollHistory : ServerResult
    {
        
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            try
            {
                if (ProcessParameters.Count > 0)
                {
                    try
                    {
                        var res = ProcessParameters[0].Split(new string[] { "-" }, StringSplitOptions.None); // convert results to array

                        long SymbolID = int.Parse(res[0]);
                        int selectedPeriod = int.Parse(res[1]);

                        MWSymbol Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer[SymbolID];
                        // Bars keep the received order here, and each point's first Model argument
                        // is its parameter index, starting at 3.
                        for (int i = 3; i < ProcessParameters.Count; i++)
                        {
                            var tmp = ProcessParameters[i].Split(new string[] { "," }, StringSplitOptions.None);

                            // Only field 4, the close in the bar layout, is used, parsed with the
                            // invariant culture.
                            Model chartData = new Model(i, double.Parse(tmp[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture));
                            // Each add is queued separately, and DataMinimum is recomputed over
                            // the whole series after every add. chartData is declared inside the
                            // loop, so each queued call adds its own point.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Symbol.SimpleChartData.Add(chartData);
                                Symbol.DataMinimum = Symbol.SimpleChartData.Min(x => x.Value);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse failures are reported here; points queued before the failure are
                        // still added.
                        VertexAppManager.Instance.TrackError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }

        }
    }
}
