using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeNix.ServerMessages
{
    /// <summary>
    /// Every server message handler implements this. The session creates the handler for a row
    /// and calls DoAction with the row's parameters (or the rows of a table reply).
    /// </summary>
    public interface ServerResult
    {
        void DoAction(List<string> ProcessParameters);

        Task DoActionAsync(List<string> ProcessParameters);
    }
}
