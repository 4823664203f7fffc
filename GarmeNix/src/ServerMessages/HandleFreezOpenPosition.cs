/*
 * Applies a server freeze flag to one open position of the current account. Messages for other
 * accounts or for unknown tickets are ignored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleFreezOpenPosition : ServerResult
    {
        public string[] Params { get; private set; }
        private List<GarmeNix.Responses.AccountHistory> HistoryRows;
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            // Parameters are account name, account id, ticket and freeze state. The id must parse
            // as a long, and nothing in this method catches a failure.
            string AccountName = ProcessParameters[0];
            long AccountID = long.Parse(ProcessParameters[1]);
            string Ticket = ProcessParameters[2];
            string FreezeState = ProcessParameters[3];


            if (AccountID != VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId)
                return;


            OpenPosition position = VertexAppManager.Instance.DataBuffer.GetOpenPosition(Ticket);
            if (position == null)
                return;

            // Only "1" freezes; any other state unfreezes.
            position.IsFreezed = FreezeState == "1";
        }
    }
}
