// Stand-in for the Xamarin Community Toolkit's snack-bar extension
// (Xamarin.CommunityToolkit.Extensions): the phone shows the snack bar's text, which PhoneHost
// prints.
using System.Linq;
using System.Threading.Tasks;
using PhoneHost;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class SnackBarExtensions
    {
        /// <summary>
        /// Shows the snack bar over element. The phone taps none of its actions, so the answer is
        /// false (dismissed without an action).
        /// </summary>
        public static Task<bool> DisplaySnackBarAsync(this VisualElement element, SnackBarOptions snackBarOptions)
        {
            var actions = snackBarOptions.Actions.Select(a => a.Text).ToArray();
            Phone.Print("snack bar: " + snackBarOptions.MessageOptions.Message
                + (actions.Length > 0 ? " [" + string.Join(" | ", actions) + "]" : ""));
            return Task.FromResult(false);
        }
    }
}
