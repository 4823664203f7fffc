/*
 * Receives the server's office-info reply; both entry points ignore their parameters, and
 * DoActionAsync returns null rather than a task.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GarmeNix.Responses;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class GetOfficeInfoResponse : ServerResult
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
