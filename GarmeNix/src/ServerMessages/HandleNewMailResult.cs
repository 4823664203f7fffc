/*
 * Adds an incoming mail to the shared mail buffer and updates everything that shows it. The mail
 * is built from positional parameters and marked unread. Its time is converted by
 * VFXUtils.FormatDate using the server and local GMT offsets, which fills the DateTime passed by
 * ref. After the buffer add, the mail pages are refreshed and a toast and a journal entry are
 * written. The flyout menu's mail badge is then set from the unread count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix.ServerMessages
{
    class HandleNewMailResult : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            DateTime Date = new DateTime();

            Mail Mail = new Mail();
            Mail.ID = long.Parse(ProcessParameters[2]);
            Mail.SenderName = ProcessParameters[6];
            Mail.Subject = ProcessParameters[4];
            Mail.SenderType = int.Parse(ProcessParameters[7]);
            // Parameter 7 feeds both fields, and sender type 2 is the only type that allows
            // replies.
            Mail.CanReply = ProcessParameters[7] == "2";

            // Only the Date filled through ref is used afterwards, because the returned string is
            // replaced below.
            Mail.MailDate = VFXUtils.FormatDate(ProcessParameters[5], VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt, VertexAppManager.Instance.DataBuffer.GmtOffset, "dd/MM/yyyy HH:mm:ss", ref Date, "Account History Date Time");
            Mail.MailStatus = false;

            // The check compares against the device's current date. A mail from today shows its
            // time of day, such as "14:05:00", and older mails show only the short date.
            if(Date.Year == DateTime.Now.Year && Date.Month == DateTime.Now.Month && Date.Day == DateTime.Now.Day)
            {
                Mail.MailDate = Date.TimeOfDay.ToString();
            }
            else
            {
                Mail.MailDate = Date.ToShortDateString();
            }
            Mail.Time = Date;


            VertexAppManager.Instance.DataBuffer.MailsBuffers.Add(Mail);
            if (VertexAppManager.Instance.MailPage != null)
                VertexAppManager.Instance.MailPage.DataSource.Refresh();

            App.ToastMSG(LocalizationResourceManager.Current.GetValue("NewMailRecieve") + " " + Mail.SenderName);

            App.SaveInJournal($"A new mail was received from {Mail.SenderName} for {VertexAppManager.Instance.LoginViewModel.UserInfo.Username}: {VertexAppManager.Instance.LoginViewModel.UserInfo.AccountID}");

            if (VertexAppManager.Instance.MailViewModel != null)
            {
                VertexAppManager.Instance.MailViewModel.MailPage.DataSource.Refresh();
            }
            
                var newMailItems = VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MenuItems
                                .Where(Item => Item.Name == "Mails").FirstOrDefault();

            // An empty badge means no unread count is shown yet, so the first new mail sets it to
            // "1" without counting.
            if (VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MailBadge == "")
            {
                VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MailBadge = "1";
                newMailItems.Badge = "1";
            }
            else
            {
                long MailNotViewed = 0;
                // The buffer already holds the new unread mail, so the count includes it.
                foreach (Mail ushmail in VertexAppManager.Instance.DataBuffer.MailsBuffers)
                {
                    if (ushmail.MailStatus == false)
                        MailNotViewed++;
                }
                if (MailNotViewed == 0)
                {
                    VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MailBadge = "";
                    newMailItems.Badge = "";
                }
                else
                {
                    VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.MailBadge = MailNotViewed.ToString();
                    newMailItems.Badge = MailNotViewed.ToString();
                }
            }
        }
    }
}
