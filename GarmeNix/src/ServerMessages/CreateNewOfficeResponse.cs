using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// This message is accepted but has no effect: the app keeps no offices, as with the office
    /// info and office update messages.
    /// </summary>
    internal class CreateNewOfficeResponse : ServerResult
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
