using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// The reply to a card deposit the gateway captured (ClientSession.OnlinePaymentRequest).
    /// Parameter 0 is the deposit's transaction number, or a negative code when the server did
    /// not book it. The journal notes either outcome; the new balance arrives with the next
    /// summary, and the request's view model closes the deposit page.
    /// </summary>
    internal class HandleOnlinePaymentRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            if (ProcessParameters.Count > 0 && long.TryParse(ProcessParameters[0], out long transaction) && transaction > 0)
            {
                App.SaveInJournal($"Online payment #{transaction} is deposited for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
            }
            else
            {
                App.SaveInJournal($"Online payment is not deposited for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");
            }
        }
    }
}
