/*
 * Moves the session to the server given in the reply. Parameter 0 becomes the ip and parameter 1
 * the port, for both SelectedServer and the login view model's server. The client then logs out
 * and logs in again with the stored user info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using static GarmeNix.VertexAppManager;

namespace GarmeNix.ServerMessages
{
    class HandleRoutingResult : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            VertexAppManager.Instance.SelectedServer.ip = ProcessParameters[0];
            VertexAppManager.Instance.SelectedServer.port = ProcessParameters[1];
            VertexAppManager.Instance.LoginViewModel.SelectedServer.ip = VertexAppManager.Instance.SelectedServer.ip;
            VertexAppManager.Instance.LoginViewModel.SelectedServer.port = VertexAppManager.Instance.SelectedServer.port;
            VertexAppManager.Instance.ClientService.Logout();

            VertexAppManager.Instance.ClientService.ChangeLogin(
                VertexAppManager.Instance.LoginViewModel.UserInfo, VertexAppManager.Instance.LoginViewModel.SelectedServer);
        }
    }
}
