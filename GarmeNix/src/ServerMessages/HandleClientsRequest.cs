/*
 * Accepts the clients-request message without acting on it; DoActionAsync returns null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class HandleClientsRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
        }
    }
}
