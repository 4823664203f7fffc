// Stand-in for Syncfusion's DarkTheme (Syncfusion.Core.XForms): the theme dictionary the app
// creates; it holds no keys of its own.
using Xamarin.Forms;

namespace Syncfusion.XForms.Themes
{
    /// <summary>
    /// Syncfusion's dark theme resources (none here: the app's own styles colour the controls).
    /// </summary>
    public class DarkTheme : ResourceDictionary
    {
    }
}
