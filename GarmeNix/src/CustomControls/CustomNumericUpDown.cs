using Syncfusion.SfNumericUpDown.XForms;

namespace GarmeNix.CustomControls
{
    /// <summary>
    /// The numeric up-down box of the alert, manage and market pages (SL, TP and amount boxes).
    /// </summary>
    public class CustomNumericUpDown : SfNumericUpDown
    {
    }
}
