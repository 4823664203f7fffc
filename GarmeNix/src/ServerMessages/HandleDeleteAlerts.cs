/*
 * Removes the alert with the id in field 2 for the selected account and refreshes the alerts page
 * if one is open.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace GarmeNix.ServerMessages
{
    class HandleDeleteAlerts : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            if (VertexAppManager.Instance.SelectedAccount == long.Parse(ProcessParameters[1]))
            {
                var alert = VertexAppManager.Instance.DataBuffer.GetAlert(ProcessParameters[2]);
                VertexAppManager.Instance.DataBuffer.AlertsBuffers.Remove(alert);
                if (VertexAppManager.Instance.AlertsPage != null)
                {
                    VertexAppManager.Instance.AlertsPage.DataSource.Refresh();
                }
                // The loading indicator is hidden only when the account matches, because only then
                // does this handler run its work.
                UserDialogs.Instance.HideLoading();
            }
        }      
    }
}
