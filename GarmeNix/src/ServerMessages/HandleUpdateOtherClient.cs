/*
 * Sets the shared ReadOnly flag when field 0 matches the logged-in client id. A field 3 of "1"
 * makes it true and any other value clears it. Updates for other clients leave it unchanged.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace GarmeNix.ServerMessages
{
    class HandleUpdateOtherClient : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;

        }
        public void DoAction(List<string> ProcessParameters)
        {
            if (ProcessParameters[0] == VertexAppManager.Instance.ClientService.LoginClientID.ToString())
            {
                VertexAppManager.Instance.DataBuffer.ReadOnly = ProcessParameters[3] == "1";
            }
            VertexAppManager.Instance.DataBuffer.AccountsBuffer.ForEach(
                account =>
                {
                });
        }


    }
}
