/*
 * Applies a server deletion of a history row for the selected account. First, field 5 is passed on
 * its own to HandlePositionFromHistory. Then the row with the ticket in field 2 is removed from
 * HistoryBuffer and from HistoryAnalyticsBuffer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    internal class HandleDeleteAccountHistoryRow : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            if (long.Parse(ProcessParameters[1]) != VertexAppManager.Instance.SelectedAccount)
            {
                return;
            }

            HandlePositionFromHistory openPos = new HandlePositionFromHistory();
            List<string> _ = new List<string>
            {
                ProcessParameters[5]
            };
            openPos.DoAction(_);

            AccountHistory hst = VertexAppManager.Instance.DataBuffer.GetHitoryRow(ProcessParameters[2]);
            if (hst != null)
            {
                VertexAppManager.Instance.DataBuffer.HistoryBuffer.Remove(hst);
                // Totals are recalculated after each buffer that actually held the row.
                VertexAppManager.Instance.HistoryPageViewModel.CalcTotalsAfterDelete();
            }
            // Parameter 2 is parsed again for every row that is compared.
            hst = VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.FirstOrDefault(x => x.Ticket == long.Parse(ProcessParameters[2]));
            if (hst != null)
            {
                VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Remove(hst);
                VertexAppManager.Instance.HistoryPageViewModel.CalcTotalsAfterDelete();
            }
        }
    }
}
