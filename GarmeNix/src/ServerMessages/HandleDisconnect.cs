/*
 * Handles a disconnect message by navigating back to the home page, passing false to
 * NavigateToHomePage; its parameters are ignored.
 */
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    class HandleDisconnect : ServerResult
    {
        public Task DoActionAsync(System.Collections.Generic.List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(System.Collections.Generic.List<string> ProcessParameters)
        {
            App.NavigateToHomePage(false);
        }
    }
}
