// Stand-in for the Xamarin Community Toolkit's snack-bar options
// (Xamarin.CommunityToolkit.UI.Views.Options): what a snack bar says, how it looks and its
// action buttons.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    /// <summary>
    /// A snack bar: its message, colour, corners, how long it stays and its action buttons.
    /// </summary>
    public class SnackBarOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();

        public Color BackgroundColor { get; set; } = Color.Default;

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);

        public Thickness CornerRadius { get; set; }

        public IEnumerable<SnackBarActionOptions> Actions { get; set; } = new SnackBarActionOptions[0];
    }

    /// <summary>
    /// The message of a snack bar and how it is written.
    /// </summary>
    public class MessageOptions
    {
        public string Message { get; set; }

        public Color Foreground { get; set; } = Color.Default;

        public Font Font { get; set; } = Font.Default;

        public Thickness Padding { get; set; }
    }

    /// <summary>
    /// An action button of a snack bar.
    /// </summary>
    public class SnackBarActionOptions
    {
        public string Text { get; set; }

        public Color ForegroundColor { get; set; } = Color.Default;

        public Font Font { get; set; } = Font.Default;
    }
}
