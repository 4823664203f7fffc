/*
 * Removes the mail whose id is in field 2 from the mail buffer and refreshes the mail page if it
 * is open.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
    class HandleDeleteMailRequest : ServerResult
    {
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            var mailId = ProcessParameters[2];
            // Both the lookup and the removal run on the main thread, where the buffer and the
            // page are updated.
            Device.BeginInvokeOnMainThread(() =>
            {
                var mail = VertexAppManager.Instance.DataBuffer.GetMail(mailId);
                VertexAppManager.Instance.DataBuffer.MailsBuffers.Remove(mail);
                if (VertexAppManager.Instance.MailPage != null)
                {
                    VertexAppManager.Instance.MailPage.DataSource.Refresh();
                }
            });
        }

    }
}
