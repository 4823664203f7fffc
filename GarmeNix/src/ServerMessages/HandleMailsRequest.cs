/*
 * Builds a Mail entry from each parameter of a mail-list reply and appends it to the shared mail
 * buffer. After each entry, the mail page's data source is refreshed while that page exists. Any
 * exception goes to TrackError and ends the loop, so entries added before the failing row remain.
 */
namespace GarmeNix.ServerMessages
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using GarmeNix.Responses;

    internal class HandleMailsRequest : ServerResult
    {
        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            try
            {
                var data = new DateTime();
                foreach (var item in ProcessParameters)
                {
                    // Fields: 0 ID, 1 full name, 2 subject, 3 server time, 4 status, 5 sender
                    // name, 6 sender type.
                    var mailParams = item.Split(new string[] { "R,@" }, System.StringSplitOptions.None);

                    var temp = new Mail();
                    temp.ID = long.Parse(mailParams[0]);
                    temp.FullName = mailParams[1];
                    temp.SenderName = mailParams[5];
                    temp.SenderType = int.Parse(mailParams[6]);
                    // Only sender type 2 allows replies. An empty sender name falls back to the
                    // full name.
                    temp.CanReply = mailParams[6] == "2" ? true : false;
                    if (temp.SenderName == "")
                    {
                        temp.SenderName = temp.FullName;
                    }
                    temp.Subject = mailParams[2];

                    VFXUtils.FormatDate(mailParams[3], VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "yyyy/MM/dd HH:mm:ss", ref data, "Account History Date Time");

                    // A mail from today shows only its time of day in TimeSpan text such as
                    // 09:30:00; an older mail shows its date as day/month/year.
                    if (data.Year == System.DateTime.Now.Year && data.Month == System.DateTime.Now.Month && data.Day == System.DateTime.Now.Day)
                    {
                        temp.MailDate = data.TimeOfDay.ToString();
                    }
                    else
                    {
                        temp.MailDate = data.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    temp.Time = data;
                    // "1" sets MailStatus true; any other value sets it false.
                    temp.MailStatus = mailParams[4] == "1" ? true : false;
                    VertexAppManager.Instance.DataBuffer.MailsBuffers.Add(temp);

                    if (VertexAppManager.Instance.MailPage != null)
                    {
                        VertexAppManager.Instance.MailPage.DataSource.Refresh();
                    }
                }
            }
            catch (System.Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }

        #endregion
    }
}
