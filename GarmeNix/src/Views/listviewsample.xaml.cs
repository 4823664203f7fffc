/*
 * Builds this page's symbol list from the shared symbol buffer, keeping visible, used, displayed
 * symbols of type 1 except id 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Responses;
using Xamarin.Forms.Xaml;
namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class listviewsample
    {
        public List<MWSymbol> xxx;


        public listviewsample()
        {
            // The filter runs only once, in the constructor, so later changes to the buffer don't
            // reach xxx.
            xxx = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.Where(symbol =>
                                  symbol.Type == 1 &&
                                  symbol.IsVisible &&
                                  symbol.IsUsed &&
                                  symbol.IsDisplay &&
                                  symbol.Id != 1).ToList();
            InitializeComponent();
        }
    }
}
