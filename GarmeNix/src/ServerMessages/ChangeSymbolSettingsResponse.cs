using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// The settings of symbols changed on the server. Each parameter is one symbol record laid
    /// out as in the symbols list (HandleSymbolsRequest), as the usage refresh also reads it
    /// (HandleRefreshIsUsedRequest). The pricing factors and trading flags of each buffered symbol
    /// are updated; ids not in the buffer are skipped.
    /// </summary>
    internal class ChangeSymbolSettingsResponse : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            foreach (string symbol in ProcessParameters)
            {
                string[] symbolData = symbol.Split(new[] { "R,@" }, StringSplitOptions.None);
                VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(symbolData[0]), out MWSymbol s);
                if (s == null)
                {
                    continue;
                }
                s.PipLocation = symbolData[3] == "" ? 0 : int.Parse(symbolData[3]);
                s.SymbolFactor = decimal.Parse(symbolData[11]);
                s.PriceCase = decimal.Parse(symbolData[12]);
                s.RefPriceCase = decimal.Parse(symbolData[13]);
                s.TickPip = symbolData[14] == "" ? 0 : long.Parse(symbolData[14]);
                s.JustClose = symbolData[28] == "1";
                s.BuyOnly = symbolData[29] == "1";
                s.TradingType = (MWSymbol.TrdaingTypeEnum)int.Parse(symbolData[29]);
            }
        }
    }
}
