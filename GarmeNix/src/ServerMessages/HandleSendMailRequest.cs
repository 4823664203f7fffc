/*
 * Works like HandleSendMail but schedules the pop with Xamarin.Forms
 * Device.BeginInvokeOnMainThread. The parameters are ignored, and the top navigation page is
 * popped without awaiting.
 */
using Plugin.FirebasePushNotification;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
    class HandleSendMailRequest : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            Device.BeginInvokeOnMainThread(() => {

                VertexAppManager.Instance.Navigation.PopAsync();


            });
        }
    }
}
