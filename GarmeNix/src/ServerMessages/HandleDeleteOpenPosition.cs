/*
 * Removes an open position of the current account and purges the history rows tied to it. The
 * position is found by the ticket in field 2. The "R,@"-separated values in field 3 are kept in
 * Params, and their field 2 is matched against each history row's OpenTicket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GarmeNix.Responses;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleDeleteOpenPosition : ServerResult
    {
        /// <summary>
        /// Holds the split values of the most recent message and is replaced on every call.
        /// </summary>
        public string[] Params { get; private set; }

        private List<AccountHistory> HistoryRows;

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            string ErrorCode = ProcessParameters[0];
            long AccountID = long.Parse(ProcessParameters[1]);

            string PositionTicket = ProcessParameters[2];
            string Values = ProcessParameters[3];
            // The check uses CurrentAccount.AccountId, not SelectedAccount.
            if (AccountID != VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId)
            {
                return;
            }
            Params = Values.Split(new string[] { "R,@" }, StringSplitOptions.None);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                VertexAppManager.Instance.DataBuffer.PositionsBuffer.Remove(VertexAppManager.Instance.DataBuffer.GetOpenPosition(PositionTicket));
                if (VertexAppManager.Instance.TradePage != null)
                {
                    VertexAppManager.Instance.TradePage.TradeListDataSource.Refresh();
                }

            });

            if (VertexAppManager.Instance.DataBuffer.HistoryBuffer != null)
            {
                // Works on a copy, and each matching row is removed in its own main-thread call,
                // so the live buffer is never changed while it is being enumerated.
                HistoryRows = VertexAppManager.Instance.DataBuffer.HistoryBuffer.ToList();
                HistoryRows.ForEach(historyRow =>
                {
                    if (historyRow.OpenTicket == Params[2])
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            VertexAppManager.Instance.DataBuffer.HistoryBuffer.Remove(historyRow);
                        });
                    }
                });
            }

        }


    }
}
