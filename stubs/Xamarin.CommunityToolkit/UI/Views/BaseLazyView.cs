// Stand-in for the Xamarin Community Toolkit's BaseLazyView (Xamarin.CommunityToolkit.UI.Views):
// a view whose content is built only when LoadViewAsync is called.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// A ContentView that a subclass fills in LoadViewAsync, marking itself loaded with SetIsLoaded.
    /// </summary>
    public abstract class BaseLazyView : ContentView
    {
        public static readonly BindableProperty IsLoadedProperty =
            BindableProperty.Create(nameof(IsLoaded), typeof(bool), typeof(BaseLazyView), false);

        /// <summary>
        /// Whether LoadViewAsync has built the content.
        /// </summary>
        public bool IsLoaded => (bool)GetValue(IsLoadedProperty);

        /// <summary>
        /// Builds the content.
        /// </summary>
        public abstract ValueTask LoadViewAsync();

        protected void SetIsLoaded(bool isLoaded)
        {
            SetValue(IsLoadedProperty, isLoaded);
        }
    }
}
