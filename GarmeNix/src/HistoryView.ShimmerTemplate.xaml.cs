/*
 * Adds to the HistoryView partial class a get-only view model property and a static template that
 * builds a placeholder shimmer.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.Shimmer;
using GarmeNix.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryView : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Having no setter, it can only be assigned during construction.
        /// </summary>
        public HistoryPageViewModel HistoryPageViewModel { get; }

        /// <summary>
        /// Being expression-bodied, each read returns a new DataTemplate, and each template use
        /// builds a separate active, full-size article shimmer whose content is an empty Label.
        /// </summary>
        public static DataTemplate HistoryShimmerTemplate => new DataTemplate(() => new SfShimmer
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            IsActive = true,
            Type = ShimmerTypes.Article,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = new Label()
        });
    }
}
