/*
 * Removes the provider with the id in field 0 from ProvidersBuffer. No account check or
 * main-thread dispatch is made.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using GarmeNix.Models.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleDeleteProviderRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            var Provider = VertexAppManager.Instance.DataBuffer.GetProvider(ProcessParameters[0]);
            VertexAppManager.Instance.DataBuffer.ProvidersBuffer.Remove(Provider);
        }
    }
}
