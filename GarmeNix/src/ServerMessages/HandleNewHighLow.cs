/*
 * Updates the high and low prices of symbols from one comma-separated string, read in triples of
 * IDs, high and low. The ID field may join several IDs with underscores, and each of those symbols
 * gets the same prices. For example, "12_15,1.2,1.1" updates symbols 12 and 15. Each price is
 * parsed, formatted by VFXUtils.SetPrice for that symbol, and parsed back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleNewHighLow : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            MWSymbol Symbol;
            string[] RefreshData = ProcessParameters[0].Split(',');
            for (long i = 0; i < RefreshData.Length; i += 3)
            {
                string[] SubScripeSymbolsID = RefreshData[i].Split('_');
                for (int j = 0; j < SubScripeSymbolsID.Length; j++)
                {
                    // An ID not in the buffer leaves Symbol null, so that ID is skipped.
                    VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(SubScripeSymbolsID[j]), out Symbol);
                    if (Symbol != null)
                    {
                        Symbol.High = decimal.Parse(VFXUtils.SetPrice(decimal.Parse(RefreshData[i + 1], System.Globalization.NumberStyles.Float), Symbol));
                        Symbol.Low = decimal.Parse(VFXUtils.SetPrice(decimal.Parse(RefreshData[i + 1 + 1], System.Globalization.NumberStyles.Float), Symbol));
                    }
                }
            }
        }
    }
}
