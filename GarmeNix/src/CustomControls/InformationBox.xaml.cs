using System.ComponentModel;
using System.Runtime.CompilerServices;
using GarmeNix.Models;
using Xamarin.Forms;


namespace GarmeNix.CustomControls
{
  public partial class InformationBox : ContentView, INotifyPropertyChanged
  {
    /// <summary>
    /// Plain auto-property that raises no change notification, so bindings only see a value
    /// assigned before binding.
    /// </summary>
    public Summary Summary { get; set; }

    /// <summary>
    /// Builds the account summary box from its XAML; MainExpander is the part callers collapse.
    /// </summary>
    public InformationBox()
    {
      InitializeComponent();
    }

  }

}
