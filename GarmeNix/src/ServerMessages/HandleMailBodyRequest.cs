/*
 * Puts a mail's body into the matching mail in the data buffer. Parameter 1 is the key passed to
 * GetMail and parameter 2 the content.
 */
namespace GarmeNix.ServerMessages
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using GarmeNix.Responses;
    using Xamarin.Essentials;

    internal class HandleMailBodyRequest : ServerResult
    {
        #region Public Methods

        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            var mailClicked = VertexAppManager.Instance.DataBuffer.GetMail(ProcessParameters[1]);
            if (mailClicked != null)
            {
                // The content is assigned on the main thread; a reply whose mail GetMail does not
                // find is dropped.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    mailClicked.MailContent = ProcessParameters[2];
                });
			}
        }

        #endregion
    }
}
