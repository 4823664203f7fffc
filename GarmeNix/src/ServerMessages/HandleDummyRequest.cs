/*
 * Accepts a dummy request and takes no action: DoAction is empty and DoActionAsync returns null.
 */
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class HandleDummyRequest : ServerResult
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
