/*
 * Loads amount units into AmountUnitsBuffer, then links every symbol to its unit. Each item is
 * split on "R,@" into id, description and factor. SetUnits then copies the description and factor
 * onto each symbol and builds its max/min amount labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleUnitsRequest : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        public void DoAction(List<string> ProcessParameters)
        {
            foreach (var item in ProcessParameters)
            {
                string[] data = item.Split(new String[] { "R,@" }, StringSplitOptions.None);
                Unit unit = new Unit();
                unit.Id = long.Parse(data[0]);
                unit.Desc = data[1];
                // Float style allows an exponent, so "1E3" parses as 1000. The current culture's
                // decimal separator applies, and bad text throws.
                unit.Factor = decimal.Parse(data[2], NumberStyles.Float);
                // Units are appended, not replaced. A repeated id adds a second entry, and
                // FirstOrDefault below picks the earlier one.
                VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.Add(unit);

            }
            SetUnits();
        }

        public void SetUnits()
        {
            try
            {
                foreach (MWSymbol symbol in VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values)
                {
                    Unit unit = VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.FirstOrDefault(x => x.Id == symbol.AmountUnitId);
                    if (unit != null)
                    {
                        symbol.AmountUnitDescription = unit.Desc;
                        symbol.MainUnitFactor = unit.Factor;
                        symbol.MaxAmountWithUnit = symbol.FormattedMaxAmount + " " + symbol.AmountUnitDescription;
                        symbol.MinAmountWithUnit = symbol.FormattedMinAmount + " " + symbol.AmountUnitDescription;
                    }

                    else
                    {
                        // A symbol with no matching unit falls back to unit id 1. If unit 1 is
                        // absent, the access below throws and the empty catch ends the pass,
                        // leaving the remaining symbols without unit data.
                        unit = VertexAppManager.Instance.DataBuffer.AmountUnitsBuffer.FirstOrDefault(x => x.Id == 1);
                        symbol.AmountUnitDescription = unit.Desc;
                        symbol.MainUnitFactor = unit.Factor;
                        symbol.MaxAmountWithUnit = symbol.FormattedMaxAmount + " " + symbol.AmountUnitDescription;
                        symbol.MinAmountWithUnit = symbol.FormattedMinAmount + " " + symbol.AmountUnitDescription;
                    }

                }
            }
            catch (Exception)
            {
            }
        }
    }

}
