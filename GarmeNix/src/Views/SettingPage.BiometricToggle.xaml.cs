/*
 * Handles the settings page's biometric switch: switching it on shows a fingerprint prompt with a
 * localized title and reason, and the view model flag follows the outcome; switching it off does
 * nothing in this handler.
 */
using Plugin.Connectivity;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using GarmeNix.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    public partial class SettingPage : ContentPage
    {
        private async void BiometricToggle_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value)
            {
                
                var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(LocalizationResourceManager.Current.GetValue("Biometric"), LocalizationResourceManager.Current.GetValue("UseBiometric")));

                // Any unsuccessful prompt result turns the flag back off and writes both
                // preference keys as false, so the saved state matches the switch.
                if (!result.Authenticated)
                {
                    SettingViewModel.IsFingerprintEnabled = false;

                    // Save to local prefs
                    App.SavePreferences("IsFingerprintEnabled", false.ToString());
                    App.SavePreferences("IsAppFirstTimeEnabledFingerprint", "false");
                }
                else
                {
                    SettingViewModel.IsFingerprintEnabled = true;
                }
            }
        }
    }
}
