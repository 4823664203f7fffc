// Stand-in for Syncfusion's SfEffectsView (Syncfusion.Core.XForms): a ContentView that shows its
// content and, when tapped, runs its touch-down and touch-up commands. It draws no effect.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.EffectsView
{
    /// <summary>
    /// The effects a touch shows (flags, as the callers cast them).
    /// </summary>
    [System.Flags]
    public enum SfEffects
    {
        None = 0,
        Highlight = 1,
        Ripple = 2,
        Scale = 4,
        Selection = 8
    }

    /// <summary>
    /// Shows its content; a tap on it runs TouchDownCommand then TouchUpCommand. The tap
    /// gesture recognizers the page adds to it are raised by the same tap.
    /// </summary>
    [ContentProperty("Content")]
    public class SfEffectsView : ContentView
    {
        /// <summary>
        /// CornerRadius is stored but never read in this stub; in Syncfusion's control it shapes
        /// the area the effects cover.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfEffectsView), default(Thickness));

        public static readonly BindableProperty TouchDownEffectsProperty =
            BindableProperty.Create(nameof(TouchDownEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.Ripple);

        public static readonly BindableProperty TouchUpEffectsProperty =
            BindableProperty.Create(nameof(TouchUpEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.None);

        public static readonly BindableProperty TouchDownCommandProperty =
            BindableProperty.Create(nameof(TouchDownCommand), typeof(ICommand), typeof(SfEffectsView));

        public static readonly BindableProperty TouchDownCommandParameterProperty =
            BindableProperty.Create(nameof(TouchDownCommandParameter), typeof(object), typeof(SfEffectsView));

        public static readonly BindableProperty TouchUpCommandProperty =
            BindableProperty.Create(nameof(TouchUpCommand), typeof(ICommand), typeof(SfEffectsView));

        public static readonly BindableProperty TouchUpCommandParameterProperty =
            BindableProperty.Create(nameof(TouchUpCommandParameter), typeof(object), typeof(SfEffectsView));

        public SfEffectsView()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnTapped();
            GestureRecognizers.Add(tap);
        }

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public SfEffects TouchDownEffects
        {
            get => (SfEffects)GetValue(TouchDownEffectsProperty);
            set => SetValue(TouchDownEffectsProperty, value);
        }

        public SfEffects TouchUpEffects
        {
            get => (SfEffects)GetValue(TouchUpEffectsProperty);
            set => SetValue(TouchUpEffectsProperty, value);
        }

        public ICommand TouchDownCommand
        {
            get => (ICommand)GetValue(TouchDownCommandProperty);
            set => SetValue(TouchDownCommandProperty, value);
        }

        public object TouchDownCommandParameter
        {
            get => GetValue(TouchDownCommandParameterProperty);
            set => SetValue(TouchDownCommandParameterProperty, value);
        }

        public ICommand TouchUpCommand
        {
            get => (ICommand)GetValue(TouchUpCommandProperty);
            set => SetValue(TouchUpCommandProperty, value);
        }

        public object TouchUpCommandParameter
        {
            get => GetValue(TouchUpCommandParameterProperty);
            set => SetValue(TouchUpCommandParameterProperty, value);
        }

        /// <summary>
        /// A touch: down, then up.
        /// </summary>
        void OnTapped()
        {
            // Both commands run one after the other once the tap has completed; Syncfusion's
            // SfEffectsView runs TouchDownCommand when the finger goes down and TouchUpCommand
            // when it lifts.
            Run(TouchDownCommand, TouchDownCommandParameter);
            Run(TouchUpCommand, TouchUpCommandParameter);
        }

        static void Run(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
