/*
 * Opens links, mail, phone and social pages and shows version and company details on an about
 * screen. The constructor finds the server whose CompanyName equals the current user's ServerName
 * and stores it as the VertexAppManager singleton's SelectedServer. The social-link commands,
 * CompanyLogo, CompanyLogoBackup and Site then read that shared server. Version is built from
 * VersionTracking and a localized label. Changes are announced through SetProperty and
 * OnPropertyChanged.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Helpers;
using GarmeNix.Responses;
using System.Linq;

namespace GarmeNix.ViewModels
{
    public class AboutViewModel : INotifyPropertyChanged
    {
        public AboutViewModel()
        {
            // FirstOrDefault leaves SelectedServer null when no server's CompanyName equals the
            // user's ServerName. The assignment replaces the shared value for every other reader
            // of VertexAppManager.Instance.SelectedServer.
            VertexAppManager.Instance.SelectedServer = VertexAppManager.Instance.Servers.ServersList.FirstOrDefault(a=>a.CompanyName == VertexAppManager.Instance.CurrentUserData.ServerName);
        }

        /// <summary>
        /// The getter builds a new Command on every read. The bound CommandParameter string is the
        /// URL handed to Launcher.OpenAsync.
        /// </summary>
        public ICommand OpenWebsiteCommand => new Command<string>(async (string url) =>
        {
            await Launcher.OpenAsync(url);
        });

        public ICommand SendEmailCommand => new Command<string>(async (string email) =>
        {
            // Prefixing the mailto scheme makes the platform open a mail composer for the bound
            // address. The Uri constructor throws if the result is not a valid URI.
            Device.OpenUri(new Uri("mailto:" + email));
        });
        public ICommand OpenFaceBookCommand => new Command<string>(async (string email) =>
        {
            // The command parameter is ignored here and in the other social commands; the link
            // comes from the shared selected server's own field.
            Device.OpenUri(new Uri(VertexAppManager.Instance.SelectedServer.Facebook));
        });
        public ICommand OpenTwitterCommand => new Command<string>(async (string email) =>
        {
            Device.OpenUri(new Uri(VertexAppManager.Instance.SelectedServer.Twitter));
        });
        public ICommand OpenYoutubeCommand => new Command<string>(async (string email) =>
        {
            Device.OpenUri(new Uri(VertexAppManager.Instance.SelectedServer.Youtube));
        });
        public ICommand OpenLinkedinCommand => new Command<string>(async (string email) =>
        {
            Device.OpenUri(new Uri(VertexAppManager.Instance.SelectedServer.Linkedin));
        });
        public ICommand MakePhoneCallCommand => new Command<string>(async (string phone) =>
        {
            // The bound parameter is passed unchanged to the platform dialer as the number to
            // call.
            PhoneDialer.Open(phone);
        });
        public string Version
        {
            get
            {
                // iOS shows only the build, while Android and every other platform show version
                // and build joined by a dot. For version 1.2 and build 7, iOS gives the label
                // followed by "7", and the others give the label followed by "1.2.7".
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return LocalizationResourceManager.Current.GetValue("Version") + " " + VersionTracking.CurrentBuild;
                    case Device.Android:
                        return LocalizationResourceManager.Current.GetValue("Version") + " " + VersionTracking.CurrentVersion + "."+VersionTracking.CurrentBuild;
                    default:
                        return LocalizationResourceManager.Current.GetValue("Version") + " " + VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild; ;
                }
            }
        }
        public string CompanyLogo
        {
            get
            {
                // The null check is made on the login view model's SelectedServer, but the logo is
                // read from VertexAppManager.Instance.SelectedServer, which is a different
                // reference.
                if (VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer == null)
                    return "";
                else
                    return VertexAppManager.Instance.SelectedServer.CompanyLogo;
            }
        }
        public string CompanyLogoBackup
        {
            get
            {
                if (VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer == null)
                    return "";
                else
                    return VertexAppManager.Instance.SelectedServer.CompanyLogoBackup;
            }
        }
        public string Site
        {
            get
            {
                if (VertexAppManager.Instance.ClientService.LoginViewModel.SelectedServer == null)
                    return "";
                else if(VertexAppManager.Instance.SelectedServer.Site.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    return VertexAppManager.Instance.SelectedServer.Site;
                else if (VertexAppManager.Instance.SelectedServer.Site.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    return VertexAppManager.Instance.SelectedServer.Site;
                else
                    return "http://"+VertexAppManager.Instance.SelectedServer.Site;
            }
        }
        /// <summary>
        /// Returns false and raises nothing when the default equality comparer finds the values
        /// equal. Otherwise it stores the value, runs onChanged, and then raises PropertyChanged
        /// under the caller's property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only through OnCollectionChanged; nothing in this class calls that method.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs changeAction)
        {
            CollectionChanged?.Invoke(this, changeAction);
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The delegate is copied into a local first, so a handler unsubscribing between the
            // null check and the call cannot leave a null to invoke.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
