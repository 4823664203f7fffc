using System.Globalization;
using System.Resources;

namespace GarmeNix.MyResources
{
    /// <summary>
    /// The strongly typed accessor for AppResources.resx (and its culture files, such as
    /// AppResources.ar.resx): the resource manager that LocalizationResourceManager reads, the
    /// culture the accessors below use, and the keys that the code reads by name.
    /// </summary>
    public class AppResources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// The resource manager of the embedded "GarmeNix.MyResources.AppResources" resources.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("GarmeNix.MyResources.AppResources", typeof(AppResources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture the accessors look up in; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Looks up the text of "Trade".
        /// </summary>
        public static string Trade => ResourceManager.GetString("Trade", Culture);

        /// <summary>
        /// Looks up the text of "Entry".
        /// </summary>
        public static string Entry => ResourceManager.GetString("Entry", Culture);
    }
}
