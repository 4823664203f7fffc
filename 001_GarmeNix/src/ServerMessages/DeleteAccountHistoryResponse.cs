using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// A history row was deleted on the server: parameter 1 is the account, parameter 2 the
    /// row's ticket, as in the row deletion that also restores a position
    /// (HandleDeleteAccountHistoryRow). The row leaves the history and the analytics, and the
    /// totals are recalculated.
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
            hst = VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.FirstOrDefault(x => x.Ticket == long.Parse(ProcessParameters[2]));
            if (hst != null)
            {
                VertexAppManager.Instance.DataBuffer.HistoryAnalyticsBuffer.Remove(hst);
                VertexAppManager.Instance.HistoryPageViewModel.CalcTotalsAfterDelete();
            }
        }
    }
}
