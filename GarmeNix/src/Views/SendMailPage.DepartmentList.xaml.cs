/*
 * Builds the department list for the mail page and the template for each of its rows.
 * CreateTradeList creates a multi-select Syncfusion list bound to Departments, and
 * CreateTradeListItem builds each row. A department's checkbox is bound two-way to its IsSelected,
 * so each department item holds its own selection state.
 */
using Syncfusion.ListView.XForms;
using GarmeNix.ViewsModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendMailPage : ContentPage
    {
        private SfListView CreateTradeList()
        {
            var tradeList = new SfListView
            {
                StyleId = "tradeList",
                AutoFitMode = AutoFitMode.DynamicHeight,
                ItemSpacing = new Thickness(4),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                VerticalOptions = LayoutOptions.Fill,
                ItemTemplate = new DataTemplate(CreateTradeListItem)
            };
            // Row 2 takes effect only once the list is placed inside a Grid.
            Grid.SetRow(tradeList, 2);
            tradeList.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor1");
            tradeList.SetBinding(SfListView.ItemsSourceProperty, "Departments");
            return tradeList;
        }

        /// <summary>
        /// One department row: a tick bound to the department's IsSelected, which
        /// SelectDeptCommand reads, and its name.
        /// </summary>
        private object CreateTradeListItem()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            var tick = new CheckBox();
            // TwoWay writes each tick back to IsSelected.
            tick.SetBinding(CheckBox.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
            var name = new Label { VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "Name");
            name.SetDynamicResource(Label.TextColorProperty, "PageTitleColor");
            row.Children.Add(tick);
            row.Children.Add(name);
            return row;
        }
    }
}
