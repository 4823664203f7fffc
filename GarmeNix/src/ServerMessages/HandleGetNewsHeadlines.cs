/*
 * Turns each parameter of a news-headline reply into a News entry and appends it to the shared
 * news buffer. The news page's data source is refreshed after each entry while that page exists.
 */
namespace GarmeNix.ServerMessages
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using GarmeNix.Responses;

    internal class HandleGetNewsHeadlines : ServerResult
    {
        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            var data = new DateTime();
            foreach (var item in ProcessParameters)
            {
                // Each item is split on the literal "R,@" into ID, server time and title, in that
                // order.
                var newsParams = item.Split(new string[] { "R,@" }, System.StringSplitOptions.None);

                var temp = new News();

                temp.ID = long.Parse(newsParams[0]);

                temp.Title = newsParams[2];

                // FormatDate is given the server GMT and the client GMT offset, and writes its
                // result through ref into data, which is reused for every item.
                VFXUtils.FormatDate(newsParams[1], VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "yyyy/MM/dd HH:mm", ref data, "NEWS Time");

                temp.Time = data;
                // The displayed time is day-first with the invariant culture, while the server's
                // format is year-first.
                temp.DisplayedTime = data.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

                VertexAppManager.Instance.DataBuffer.NewsBuffer.Add(temp);

                if (VertexAppManager.Instance.NewsPage != null)
                {
                    VertexAppManager.Instance.NewsPage.DataSource.Refresh();
                }
            }
        }

        #endregion
    }
}
