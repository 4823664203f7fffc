/*
 * Turns a chart history response into the chart data of one symbol. The first parameter holds
 * symbol id and period joined by "-", and each parameter from index 3 on is a comma-separated bar.
 * The bars are parsed into ChartData and stored on the symbol both as a list and as JSON, and the
 * period is recorded. Any failure goes to TrackError before the symbol's fields are assigned, so
 * they stay as they were.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    
    class HandleGetChartHistory : ServerResult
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
                    var ChartList = new List<ChartData>();
                    var res = ProcessParameters[0].Split(new string[] { "-" }, StringSplitOptions.None); // convert results to array

                    // The id is parsed as an int before being widened to long, so an id beyond int
                    // range throws.
                    long SymbolID = int.Parse(res[0]);
                    int selectedPeriod = int.Parse(res[1]);

                    MWSymbol Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer[SymbolID];
                    // Walks from the last parameter down to index 3, so the list is the reverse of
                    // the received order; indices 1 and 2 are not read.
                    for (int i = ProcessParameters.Count - 1; i > 2; i--)
                    {
                        var tmp = ProcessParameters[i].Split(new string[] { "," }, StringSplitOptions.None);
                        ChartData chartData = new ChartData()
                        {
                            open = decimal.Parse(tmp[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            high = decimal.Parse(tmp[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            low = decimal.Parse(tmp[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            close = decimal.Parse(tmp[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            volume = decimal.Parse(tmp[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture)
                        };
                        // Bar fields are time, open, high, low, close and volume. The time must
                        // match day/month/year hour:minute in 24-hour form exactly.
                        DateTime exact = DateTime.ParseExact(tmp[0], "dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        chartData.datetime = exact;
                        // The parsed time carries no zone, so the cast to DateTimeOffset applies
                        // the device's local offset before converting to Unix milliseconds.
                        long tt = ((DateTimeOffset)exact).ToUnixTimeMilliseconds();
                        chartData.time = tt;
                        ChartList.Add(chartData);
                    }

                    string serializedChartData = Newtonsoft.Json.JsonConvert.SerializeObject(ChartList);
                    Symbol.ChartHistory = serializedChartData;
                    Symbol.ChartHistoryList = ChartList;
                    Symbol.ChartPeriod = selectedPeriod;
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }
    }
}
