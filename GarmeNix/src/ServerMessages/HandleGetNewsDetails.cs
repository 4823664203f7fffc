/*
 * Stores a news item's body text. Parameter 0 is the item's ID and parameter 1 its details; a
 * reply whose ID is not in the news buffer is dropped.
 */
namespace GarmeNix.ServerMessages
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    internal class HandleGetNewsDetails : ServerResult
    {
        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            var news = VertexAppManager.Instance.DataBuffer.NewsBuffer.FirstOrDefault(x => x.ID == long.Parse(ProcessParameters[0]));

            if (news != null)
            {
                news.Details = ProcessParameters[1];
            }
        }

        #endregion
    }
}
