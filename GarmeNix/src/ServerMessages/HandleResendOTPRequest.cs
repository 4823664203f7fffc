/*
 * Receives the resend-OTP reply and takes no action: DoAction ignores its parameters, and
 * DoActionAsync returns null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GarmeNix.ServerMessages
{
    class HandleResendOTPRequest : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
        }
    }
}
