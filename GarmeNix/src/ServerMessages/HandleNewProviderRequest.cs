/*
 * Creates a Provider from a server push and appends it to the shared providers buffer. It reads
 * seven positional fields: id, name, description, email, mobile, address and an enabled flag. The
 * append runs on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Models.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleNewProviderRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {

            Provider newProvider = new Provider();
            newProvider.ProvidertId = Int64.Parse(ProcessParameters[0]);
            newProvider.ProvidertName = ProcessParameters[1];
            newProvider.ProviderDescription = ProcessParameters[2];
            newProvider.ProviderEmail = ProcessParameters[3];
            newProvider.ProviderMobile = ProcessParameters[4];
            newProvider.ProviderAddress = ProcessParameters[5];
            // Only the exact string "1" enables the provider. Any other value, including "0",
            // "true" or an empty string, leaves it disabled.
            if (ProcessParameters[6] == "1")
            {
                newProvider.isEnabled = true;
            }
            else
            {
                newProvider.isEnabled = false;
            }


            VertexAppManager.Instance.DataBuffer.ProvidersBuffer.Add(newProvider);
        }
    }
}
