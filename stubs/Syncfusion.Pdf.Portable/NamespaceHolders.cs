// Stand-ins for namespaces of Syncfusion's PDF library that GarmeNix imports without using a type
// from them: Syncfusion.Pdf.Grid (ViewsModels/HistoryPageViewModel.cs) and Syncfusion.Compression
// (Views/GridPage.xaml.cs).
namespace Syncfusion.Pdf.Grid
{
    internal static class NamespaceHolder
    {
    }
}

namespace Syncfusion.Compression
{
    internal static class NamespaceHolder
    {
    }
}
