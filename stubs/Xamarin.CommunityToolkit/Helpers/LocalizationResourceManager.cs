// Stand-in for the Xamarin Community Toolkit's LocalizationResourceManager
// (Xamarin.CommunityToolkit.Helpers): reads the app's strings from its ResourceManager in the
// current culture and tells the bindings when the culture changes.
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// The app's string resources in the culture the user chose. Bindings made by the Translate
    /// extension read the indexer, so they show the new texts after SetCulture.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        ResourceManager resourceManager;
        CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        LocalizationResourceManager()
        {
        }

        public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The culture the texts are read in.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            set => SetCulture(value);
        }

        /// <summary>
        /// The text of the resource named text in the current culture.
        /// </summary>
        public string this[string text] => GetValue(text);

        /// <summary>
        /// Reads the texts from resource from now on.
        /// </summary>
        public void Init(ResourceManager resource)
        {
            resourceManager = resource;
        }

        /// <summary>
        /// The text of the resource named text in the current culture (null when there is none).
        /// </summary>
        public string GetValue(string text)
        {
            return resourceManager.GetString(text, currentCulture);
        }

        /// <summary>
        /// Reads the texts in language from now on and tells every binding to read them again.
        /// </summary>
        public void SetCulture(CultureInfo language)
        {
            currentCulture = language;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
