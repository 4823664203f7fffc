// Stand-in for the Xamarin Community Toolkit's TranslateExtension
// (Xamarin.CommunityToolkit.Extensions): {xct:Translate Key} binds a text to the resource named
// Key, read through LocalizationResourceManager.
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>
    /// A one-way binding to LocalizationResourceManager.Current[Text], so the text follows the
    /// culture.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// The resource name.
        /// </summary>
        public string Text { get; set; } = string.Empty;

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding($"[{Text}]", BindingMode.OneWay, source: LocalizationResourceManager.Current);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
