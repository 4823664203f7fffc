/*
 * Receives the privileges reply from the server; DoAction does nothing with the parameters and
 * DoActionAsync returns null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class GetPrivsResponse : ServerResult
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
