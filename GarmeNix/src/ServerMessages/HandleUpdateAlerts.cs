/*
 * Applies a server update to an existing alert of the selected account, then hides the loading
 * dialog.
 */
using System;
using System.Collections.Generic;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleUpdateAlerts : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;

        }

        public void DoAction(List<string> ProcessParameters)
        {
            // A different account, or an alert id not found by GetAlert, returns early without
            // hiding the loading indicator.
            if (VertexAppManager.Instance.SelectedAccount != long.Parse(ProcessParameters[1]))
                return;
            Alert alert = VertexAppManager.Instance.DataBuffer.GetAlert(ProcessParameters[2]);

            if (alert == null) return;
            alert.SymbolID = ProcessParameters[3];
            // Fields used: 3 symbol, 4 condition, 5 value (invariant culture), 7 type. Field 6 is
            // not read.
            alert.Value = decimal.Parse(ProcessParameters[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);

            alert.Condition = int.Parse(ProcessParameters[4]);

            alert.Type = int.Parse(ProcessParameters[7]);

            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
 

        }

    }

}
