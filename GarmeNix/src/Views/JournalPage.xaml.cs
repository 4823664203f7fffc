/*
 * Journal page that registers itself and its view model with a shared app manager when
 * constructed, and resets the view model's defaults each time it appears.
 */
using GarmeNix.ViewsModels;
using Syncfusion.DataSource;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JournalPage : ContentPage
    {
        public JournalViewModel ViewModel => BindingContext as JournalViewModel;
        public DataSource DisplayListDataSource => listView.DataSource;
        public DatePicker DatePicker => datePicker;

        public JournalPage()
        {
            // Must run before the following lines, which dereference ViewModel.
            InitializeComponent();
            VertexAppManager.Instance.JournalViewModel = ViewModel;
            // The chained assignment gives both the manager and the view model this page.
            VertexAppManager.Instance.JournalPage = ViewModel.JournalPage = this;
        }

        protected override void OnAppearing()
        {
            ViewModel.SetDefaultValue();
            base.OnAppearing();
        }
    }
}
