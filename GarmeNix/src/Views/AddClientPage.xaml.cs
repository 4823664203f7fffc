/*
 * Page code-behind whose entry does not take typed input: focusing it runs a view-model command
 * instead.
 */
using GarmeNix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Effects;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddClientPage : ContentPage
    {
        public AddClientPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Unfocusing first stops the entry from taking typed input. The command then runs without
        /// a parameter, so BindingContext must already be an AddUserViewModel.
        /// </summary>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
           (sender as Entry).Unfocus();
            (BindingContext as AddUserViewModel).SelectServerCommand.Execute(null);

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
