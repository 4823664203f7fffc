/*
 * Builds a News item from a server push and appends it to the shared news buffer. The time at
 * index 1 is converted with the server and local GMT offsets, and the title comes from index 2.
 * The open news page's data source is refreshed so the new item shows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;

namespace GarmeNix.ServerMessages
{
    class HandleNewNews : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            DateTime Time = new DateTime();

            News news = new News();
            news.ID = long.Parse(ProcessParameters[0]);
            news.Title = ProcessParameters[2];
            // FormatDate writes its result into Time by reference. That value fills both the
            // stored time and the display string, which is reformatted with dashes.
            VFXUtils.FormatDate(ProcessParameters[1], VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "yyyy/MM/dd HH:mm", ref Time, "NEWS Time");
            news.Time = Time;
            news.DisplayedTime = Time.ToString("yyyy-MM-dd HH:mm");

            VertexAppManager.Instance.DataBuffer.NewsBuffer.Add(news);
            // NewsPage is null while the page is not open; in that case the item is still
            // buffered, and the list shows it when the page is built.
            if (VertexAppManager.Instance.NewsPage != null) { VertexAppManager.Instance.NewsPage.DataSource.Refresh(); }
        }
    }
}
