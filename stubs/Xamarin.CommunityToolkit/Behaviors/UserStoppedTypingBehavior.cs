// Stand-in for the Xamarin Community Toolkit's UserStoppedTypingBehavior
// (Xamarin.CommunityToolkit.Behaviors): runs a command once the user has stopped typing for a
// while.
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// When the text of its view has not changed for StoppedTypingTimeThreshold milliseconds and
    /// is at least MinimumLengthThreshold long, executes Command on the main thread with
    /// CommandParameter, or with the text when no parameter is set. Its bindings read the view's
    /// BindingContext.
    /// </summary>
    public class UserStoppedTypingBehavior : Behavior<InputView>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UserStoppedTypingBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(UserStoppedTypingBehavior));

        public static readonly BindableProperty StoppedTypingTimeThresholdProperty =
            BindableProperty.Create(nameof(StoppedTypingTimeThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 1000);

        public static readonly BindableProperty MinimumLengthThresholdProperty =
            BindableProperty.Create(nameof(MinimumLengthThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 0);

        CancellationTokenSource typing;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// How long, in milliseconds, the text must stay unchanged.
        /// </summary>
        public int StoppedTypingTimeThreshold
        {
            get => (int)GetValue(StoppedTypingTimeThresholdProperty);
            set => SetValue(StoppedTypingTimeThresholdProperty, value);
        }

        /// <summary>
        /// The shortest text that runs the command.
        /// </summary>
        public int MinimumLengthThreshold
        {
            get => (int)GetValue(MinimumLengthThresholdProperty);
            set => SetValue(MinimumLengthThresholdProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            bindable.PropertyChanged += OnViewPropertyChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            typing?.Cancel();
            bindable.PropertyChanged -= OnViewPropertyChanged;
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        async void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != InputView.TextProperty.PropertyName)
            {
                return;
            }
            typing?.Cancel();
            typing = new CancellationTokenSource();
            var token = typing.Token;
            var text = ((InputView)sender).Text ?? string.Empty;
            try
            {
                await Task.Delay(StoppedTypingTimeThreshold, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            if (text.Length < MinimumLengthThreshold)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                var parameter = CommandParameter ?? text;
                if (Command != null && Command.CanExecute(parameter))
                {
                    Command.Execute(parameter);
                }
            });
        }
    }
}
