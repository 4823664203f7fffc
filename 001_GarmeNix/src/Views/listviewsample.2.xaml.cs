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
