/*
 * Shows a server broadcast as an alert by splitting the first parameter on "!@#" and passing the
 * first two parts to App.AlertMSG.
 */
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class HandleBroadcastMessage:ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // The text needs at least one "!@#" separator, because split[1] is read.
            List<string> split = new List<string>(ProcessParameters[0].Split(new string[] { "!@#" }, System.StringSplitOptions.None));
            App.AlertMSG(split[0], split[1]);
        }
    }
}
