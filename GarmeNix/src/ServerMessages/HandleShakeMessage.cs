/*
 * Records the local time of the latest shake message in DataBuffer.LastShakeMsgTime, the same
 * field HandleRequestAlerts sets; the parameters are ignored.
 */
using System.Collections.Generic;

namespace GarmeNix.ServerMessages
{
    class HandleShakeMessage : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            VertexAppManager.Instance.DataBuffer.LastShakeMsgTime = System.DateTime.Now;
        }
    }
}
