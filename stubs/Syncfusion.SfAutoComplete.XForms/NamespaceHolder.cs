// Stand-in for Syncfusion's Syncfusion.SfAutoComplete.XForms: GarmeNix imports the namespace
// (Views/GridPage.xaml.cs) and uses no type from it.
namespace Syncfusion.SfAutoComplete.XForms
{
    internal static class NamespaceHolder
    {
    }
}
