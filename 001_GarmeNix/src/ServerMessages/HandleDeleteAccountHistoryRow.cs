using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// Removes a deleted history row and restores the position that came from it, sent in parameter
    /// 5.
    /// </summary>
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
            // The position is restored before the history row is removed.
            openPos.DoAction(_);

            new DeleteAccountHistoryResponse().DoAction(ProcessParameters);
        }
    }
}
