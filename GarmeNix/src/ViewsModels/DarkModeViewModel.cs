/*
 * Keeps three theme choices mutually exclusive, applies the chosen one to
 * Application.Current.UserAppTheme and saves it under the AppThemeMode preference. Turning one
 * flag on clears the other two through their setters, and with false those setters only store the
 * value. The constructor restores the saved choice and records it in FirstTimeValue. Each command
 * just sets its matching flag.
 */
using System.Runtime.CompilerServices;
using GarmeNix.ViewModels;
using Xamarin.Forms;

namespace GarmeNix.ViewsModels
{
    public class DarkModeViewModel : BaseViewModel
    {
        bool _useDarkMode;
        bool _useLightMode;
        bool _useDeviceThemeSetting;
        /// <summary>
        /// Stays null when the saved preference matches none of the three values, in which case no
        /// flag is set.
        /// </summary>
        public string FirstTimeValue;
        public bool UseDarkMode
        {
            get => _useDarkMode;
            set
            {
                if (value)
                {
                    UseLightMode = UseDeviceThemeSetting = false;
                    Application.Current.UserAppTheme = OSAppTheme.Dark;
                    App.SavePreferences("AppThemeMode", "DarkAppTheme");

                }
                SetProperty(ref _useDarkMode, value);
            }
        }
        public bool UseLightMode
        {
            get => _useLightMode;
            set
            {
                if (value)
                {
                    UseDarkMode = UseDeviceThemeSetting = false;
                    Application.Current.UserAppTheme = OSAppTheme.Light;
                    App.SavePreferences("AppThemeMode", "LightAppTheme");
                }
                SetProperty(ref _useLightMode, value);
            }
        }
        public bool UseDeviceThemeSetting
        {
            get => _useDeviceThemeSetting;
            set
            {
                if (value)
                {
                    UseLightMode = UseDarkMode = false;
                    var thmm = Application.Current.RequestedTheme;
                    // Unspecified lets the app follow the device's theme.
                    Application.Current.UserAppTheme = OSAppTheme.Unspecified;
                    App.SavePreferences("AppThemeMode", "SystemAppTheme");
                }
                SetProperty(ref _useDeviceThemeSetting, value);
            }
        }
        public Command DarkModeCommand { get; }
        public Command LightModeCommand { get; }
        public Command DeviceThemeSettingModeCommand { get; }
        public DarkModeViewModel()
        {
            // The preference is read again for each comparison.
            if (App.ReadPreferences("AppThemeMode") == "DarkAppTheme")
            {
                this.UseDarkMode = true;
                FirstTimeValue = "DarkAppTheme";
            }
            else if (App.ReadPreferences("AppThemeMode") == "LightAppTheme")
            {
                this.UseLightMode = true;
                FirstTimeValue = "LightAppTheme";
            }
            else if (App.ReadPreferences("AppThemeMode") == "SystemAppTheme")
            {
                this.UseDeviceThemeSetting = true;
                FirstTimeValue = "SystemAppTheme";
            }
            DarkModeCommand = new Command(DarkModeClicked);
            LightModeCommand = new Command(LightModeClicked);
            DeviceThemeSettingModeCommand = new Command(DeviceThemeSettingModeClicked);

        }
        void DarkModeClicked(object obj) => UseDarkMode = true;
        void LightModeClicked(object obj) => UseLightMode = true;
        void DeviceThemeSettingModeClicked(object obj) => UseDeviceThemeSetting = true;
        public override void OnCallBack()
        {

        }
    }
}
