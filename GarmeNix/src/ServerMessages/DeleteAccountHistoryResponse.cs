using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// A history row was deleted on the server: parameter 1 is the account, parameter 2 the
    /// row's ticket. The row leaves the history and the analytics, and the totals are
    /// recalculated; HandleDeleteAccountHistoryRow does the same after restoring the position.
    /// </summary>
    internal class DeleteAccountHistoryResponse : ServerResult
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
            AccountHistory hst = VertexAppManager.Instance.DataBuffer.GetHitoryRow(ProcessParameters[2]);
            if (hst != null)
            {
                VertexAppManager.Instance.DataBuffer.HistoryBuffer.Remove(hst);
                VertexAppManager.Instance.HistoryPageViewModel.CalcTotalsAfterDelete();
            }
            // The analytics buffer holds its own copy of the row, so it is searched and updated
            // separately, and totals are recalculated again.
            hst = VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.FirstOrDefault(x => x.Ticket == long.Parse(ProcessParameters[2]));
            if (hst != null)
            {
                VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Remove(hst);
                VertexAppManager.Instance.HistoryPageViewModel.CalcTotalsAfterDelete();
            }
        }
    }
}
