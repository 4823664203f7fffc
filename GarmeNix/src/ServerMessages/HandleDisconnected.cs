/*
 * Accepts a disconnected notice and does nothing: DoAction is empty and DoActionAsync returns
 * null.
 */
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class HandleDisconnected : ServerResult
    {
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
        }
    }
}
