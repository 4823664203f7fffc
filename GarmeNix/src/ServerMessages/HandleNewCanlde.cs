/*
 * Applies a live candle update for one symbol, which parameter 0 selects from the shared symbols
 * buffer by ID. When parameter 1, the period, matches the symbol's chart period, two bars are
 * built and passed together to the symbol's chart refresh. The first is a price candle: time,
 * open, high, low, close and volume from parameters 2 to 7. The second is a volume bar: time in 8,
 * a single price in 9, volume in 10. Period 4 updates also append the close price to the symbol's
 * simple chart on the main thread. A malformed field throws, and the exception is swallowed,
 * dropping the message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleNewCanlde : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            MWSymbol Symbol;
            try
            {
                Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer[long.Parse(ProcessParameters[0])];
                if (Symbol != null)
                {
                    int Period = int.Parse(ProcessParameters[1]);
                    if (Symbol.ChartPeriod == Period)
                    {
                        // Both times use the fixed "dd/MM/yyyy HH:mm" format, so they carry
                        // minutes but no seconds.
                        DateTime newVolumeTime = DateTime.ParseExact(ProcessParameters[8], "dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                        DateTime CanldeTime = DateTime.ParseExact(ProcessParameters[2], "dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        // ParseExact returns a DateTime of unspecified kind, and DateTimeOffset
                        // treats that kind as local time. The millisecond timestamp therefore
                        // applies the device's own offset to the parsed time.
                        long CandleTimestamp = new DateTimeOffset(CanldeTime).ToUnixTimeMilliseconds();
                        ChartData Chart = new ChartData()
                        {
                            datetime = CanldeTime,
                            time = CandleTimestamp,
                            open = decimal.Parse(ProcessParameters[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            high = decimal.Parse(ProcessParameters[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            low = decimal.Parse(ProcessParameters[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            close = decimal.Parse(ProcessParameters[6], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            volume = decimal.Parse(ProcessParameters[7], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),

                        };
                        long newVolumeTimestamp = new DateTimeOffset(newVolumeTime).ToUnixTimeMilliseconds();

                        // All four prices come from parameter 9, so the volume bar is flat at that
                        // one value, and its height lies in the volume field.
                        ChartData VolumeData = new ChartData()
                        {
                            datetime = newVolumeTime,
                            time = newVolumeTimestamp,
                            open = decimal.Parse(ProcessParameters[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            high = decimal.Parse(ProcessParameters[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            low = decimal.Parse(ProcessParameters[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            close = decimal.Parse(ProcessParameters[9], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            volume = decimal.Parse(ProcessParameters[10], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),

                        };
                        Symbol.RefreshChartData(Chart, VolumeData, Period);
                    }
                    // This check is outside the period match, so period 4 messages feed the simple
                    // chart even when the symbol's main chart shows another period.
                    if (Period == 4)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // The X value is the list count plus one, so points are numbered 1, 2,
                            // 3 in arrival order. The count is read inside the callback, so it
                            // includes points already added on the main thread.
                            Model Point = new Model(Symbol.SimpleChartData.Count + 1, double.Parse(ProcessParameters[6], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture));
                            Symbol.SimpleChartData.Add(Point);
                        });
                    }
                }

            }
            catch (Exception e)
            {

            }
        }
    }
}
