/*
 * Ignores its parameters and, on the main thread via Xamarin.Essentials, pops the top page of
 * VertexAppManager's navigation stack without awaiting the pop.
 */
using Plugin.FirebasePushNotification;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleSendMail : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            MainThread.BeginInvokeOnMainThread(() => {

                VertexAppManager.Instance.Navigation.PopAsync();


            });
        }
    }
}
