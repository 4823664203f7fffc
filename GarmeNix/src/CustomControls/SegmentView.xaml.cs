/*
 * A two-option toggle control in which each tap flips IsFirstIndexSelected, whose setter redraws
 * the view, and then runs OnTapCommand with 0 when the first option is now selected and 1
 * otherwise. Redrawing resizes the two grid columns, swaps which label and frame is visible on
 * each side, and picks a background color from the requested app theme. The constructor does not
 * redraw, so the layout stays as the XAML builds it until the property is set or tapped.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix.CustomControls
{
    public partial class SegmentView : ContentView
    {
        public static readonly BindableProperty FirstIndexTextProperty
            = BindableProperty.Create(nameof(FirstIndexText), typeof(string), typeof(SegmentView), defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SecondIndexTextProperty
            = BindableProperty.Create(nameof(SecondIndexText), typeof(string), typeof(SegmentView), defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty OnTapCommandProperty
            = BindableProperty.Create(nameof(OnTapCommand), typeof(ICommand), typeof(SegmentView), defaultBindingMode: BindingMode.TwoWay);

        public string FirstIndexText
        {
            get => (string)GetValue(FirstIndexTextProperty);
            set => SetValue(FirstIndexTextProperty, value);
        }

        public string SecondIndexText
        {
            get => (string)GetValue(SecondIndexTextProperty);
            set => SetValue(SecondIndexTextProperty, value);
        }

        public ICommand OnTapCommand
        {
            get => (ICommand)GetValue(OnTapCommandProperty);
            set => SetValue(OnTapCommandProperty, value);
        }

        /// <summary>
        /// This is a plain field, not a bindable property, so bindings cannot target
        /// IsFirstIndexSelected, and every set redraws even when the value is unchanged.
        /// </summary>
        private bool isFirstIndexSelected = false;
        public bool IsFirstIndexSelected
        {
            get => isFirstIndexSelected;
            set
            {
                isFirstIndexSelected = value;
                UpdateSegmentView();
            }
        }

        public SegmentView()
        {
            InitializeComponent();
        }

        private void OnTapped(object sender, EventArgs e)
        {
            // The flip comes first so the argument reflects the new state: starting on the second
            // option, a tap selects the first and sends 0.
            IsFirstIndexSelected = !IsFirstIndexSelected;
            var isFirstIndexSelectedArugment = (IsFirstIndexSelected) ? 0 : 1;
            // The null-conditional call lets the control still toggle when no command is bound.
            OnTapCommand?.Execute(isFirstIndexSelectedArugment);
        }

        private void UpdateSegmentView()
        {
            if (IsFirstIndexSelected)
            {
                ResetWidthFirstIndexView();
                UpdateFirstIndexView();
            }
            else
            {
                ResetWidthSecondIndexView();
                UpdateSecondIndexView();
            }
        }

        private void UpdateFirstIndexView()
        {
            // The selected side shows its frame and the other side shows its label;
            // UpdateSecondIndexView mirrors this.
            firstElementLabel.IsVisible = false;
            secondElementFrame.IsVisible = false;
            secondElementLabel.IsVisible = true;
            firstElementFrame.IsVisible = true;
            MainFrame.BackgroundColor = (AppInfo.RequestedTheme == AppTheme.Dark) ? Color.FromHex("#AEAEAE") : Color.FromHex("#F1F1F1");
        }

        private void UpdateSecondIndexView()
        {
            firstElementFrame.IsVisible = false;
            secondElementLabel.IsVisible = false;
            secondElementFrame.IsVisible = true;
            firstElementLabel.IsVisible = true;
            MainFrame.BackgroundColor = (AppInfo.RequestedTheme == AppTheme.Dark) ? Color.FromHex("#3A3B3C") : Color.FromHex("#AEAEAE");
        }

        private void ResetWidthFirstIndexView()
        {
            // The selected column takes a fixed width of 22 and the other column fills the rest.
            MainGrid.ColumnDefinitions[0].Width = 22;
            MainGrid.ColumnDefinitions[1].Width = GridLength.Star;
        }

        private void ResetWidthSecondIndexView()
        {
            MainGrid.ColumnDefinitions[0].Width = GridLength.Star;
            MainGrid.ColumnDefinitions[1].Width = 22;
        }
    }
}
