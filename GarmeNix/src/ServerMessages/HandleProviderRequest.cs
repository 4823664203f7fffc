/*
 * Replaces DataBuffer.ProvidersBuffer with the providers in this message. It clears the buffer,
 * then parses fields 1 to 7 of each "R,@" record into a Provider and adds it.
 */
using System;
using System.Collections.Generic;
using GarmeNix.Models.Responses;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
    class HandleProviderRequest : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }
        public void DoAction(List<string> ProcessParameters)
        {
            VertexAppManager.Instance.DataBuffer.ProvidersBuffer.Clear();

            foreach (string provider in ProcessParameters)
            {
                string[] rec = provider.Split(new[] { "R,@" }, StringSplitOptions.None);
                Provider prov = new Provider();
                prov.ProvidertId = long.Parse(rec[1]); ;
                prov.ProvidertName = rec[2]; ;
                prov.ProviderDescription = rec[3]; ;
                prov.ProviderEmail = rec[4]; ;
                prov.ProviderMobile = rec[5]; ;
                prov.ProviderAddress = rec[6]; ;
                // Only the exact text "1" enables a provider; anything else leaves it disabled.
                prov.isEnabled = rec[7] == "1" ? true : false; ;
                
                VertexAppManager.Instance.DataBuffer.ProvidersBuffer.Add(prov);
            }
        }

    }
}
