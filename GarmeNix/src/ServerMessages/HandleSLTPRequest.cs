/*
 * Receives the SLTP reply but takes no action: DoAction has an empty body, and DoActionAsync
 * returns null.
 */
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleSLTPRequest : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
           
        }
    }
}
