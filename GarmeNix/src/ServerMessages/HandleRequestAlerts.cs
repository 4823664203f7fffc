/*
 * Loads the alerts list and finishes a login or user switch. It stamps the handshake as received
 * and adds the parsed alerts to DataBuffer.AlertsBuffers. It then refreshes the alerts page,
 * clears WaitForSwitchUser and hides the loading dialog. Price sending starts only after all of
 * that.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using GarmeNix.Responses;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
    class HandleRequestAlerts : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {


            VertexAppManager.Instance.DataBuffer.LastShakeMsgTime = System.DateTime.Now;


            VertexAppManager.Instance.DataBuffer.Handeshakerecieved = true;
            foreach (string Alert in ProcessParameters)
            {
                // Fields are 0 AlertId, 1 symbol id, 2 Condition, 3 Value, 4 Type, 5 enabled flag,
                // 6 hit time and 7 hit price.
                string[] rec = Alert.Split(new[] { "R,@" }, StringSplitOptions.None);
                GarmeNix.Responses.Alert alert = new GarmeNix.Responses.Alert();
                alert.AlertId = long.Parse(rec[0]);
                alert.SymbolID = rec[1];
                // The value is parsed with the invariant culture, like the NumberStyles.Float
                // parsing used elsewhere.
                alert.Value = decimal.Parse(rec[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                alert.HitPrice = rec[7];
                alert.Condition = int.Parse(rec[2]);
                alert.Type = int.Parse(rec[4]);
                alert.Enabled = rec[5] == "1";
                alert.HitTime = rec[6];
                // Alerts with a Condition above 4 are parsed but never buffered. A malformed
                // record throws before StartSendPrices, so the loading dialog stays shown.
                if (alert.Condition <= 4)
                {
                    VertexAppManager.Instance.DataBuffer.AlertsBuffers.Add(alert);
                }
            }

            if (VertexAppManager.Instance.AlertsPage != null)
                VertexAppManager.Instance.AlertsPage.DataSource.Refresh();
            VertexAppManager.Instance.ClientService.WaitForSwitchUser = false;
            UserDialogs.Instance.HideLoading();
            VertexAppManager.Instance.ClientService.StartSendPrices();
        }
    }
}
