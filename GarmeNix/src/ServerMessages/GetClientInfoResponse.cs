/*
 * Receives the server's client-info reply; neither entry point acts on the parameters, and
 * DoActionAsync returns null rather than a task.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using GarmeNix.Responses;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class GetClientInfoResponse : ServerResult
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
