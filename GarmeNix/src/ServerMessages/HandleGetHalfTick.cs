/*
 * Applies a server reply carrying a symbol's partly formed chart bar. The first parameter names
 * the symbol. The second holds either the bar as comma-separated date, open, high, low, close and
 * volume, or "NO". The parsed bar, or null for "NO", is stored as ChartHalfTick on the symbol in
 * the shared symbols buffer.
 */
namespace GarmeNix.ServerMessages
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using GarmeNix.Responses;

    internal class HandleGetHalfTick : ServerResult
    {
        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // The first parameter is split on '-'; for example "12-5" gives symbol 12 and the
            // value 5.
            var symbolParams = ProcessParameters[0].Split('-');
            long symbolID = int.Parse(symbolParams[0]);
            var timeFrame = int.Parse(symbolParams[1]);
            // The indexer throws if the symbol is not in the buffer, so the symbol must already be
            // loaded.
            var tempSymbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer[symbolID];

            if (ProcessParameters[1] != "NO")
            {
                var halfBarData = ProcessParameters[1].Split(',');
                var temp = new ChartData
                {
                    open = decimal.Parse(halfBarData[1], NumberStyles.Float),
                    high = decimal.Parse(halfBarData[2], NumberStyles.Float),
                    low = decimal.Parse(halfBarData[3], NumberStyles.Float),
                    close = decimal.Parse(halfBarData[4], NumberStyles.Float),
                    volume = decimal.Parse(halfBarData[5], NumberStyles.Float)
                };
                var datetime = System.DateTime.ParseExact(halfBarData[0], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

                temp.datetime = datetime;
                // ParseExact returns an unspecified-kind time, which the DateTimeOffset conversion
                // treats as device local time, so the epoch milliseconds follow the device's time
                // zone.
                var unixTimeMilliseconds = ((System.DateTimeOffset)datetime).ToUnixTimeMilliseconds();

                temp.time = unixTimeMilliseconds;

                tempSymbol.ChartHalfTick = temp;
            }
            else
            {
                // Clearing on "NO" keeps an earlier half bar from staying on the symbol.
                tempSymbol.ChartHalfTick = null;
            }
        }

        #endregion
    }
}
