// Stand-in for Xamarin.Essentials' device features the app calls (Xamarin.Essentials): Browser, Launcher, Email,
// PhoneDialer, Vibration, DeviceDisplay, Permissions. This phone opens nothing: each request is printed (PhoneHost).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using PhoneHost;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens web pages in the phone's browser.
    /// </summary>
    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            Phone.Print("browser asked to open " + uri + " (" + options.LaunchMode + "); this phone opens nothing");
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// How the browser is opened.
    /// </summary>
    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }

        public Color? PreferredToolbarColor { get; set; }

        public Color? PreferredControlColor { get; set; }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public enum BrowserTitleMode
    {
        Default = 0,
        Show = 1,
        Hide = 2
    }

    /// <summary>
    /// Opens an address with the app that handles it.
    /// </summary>
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Phone.Print("asked to open " + uri + "; this phone opens nothing");
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Opens the dialer with a number.
    /// </summary>
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Phone.Print("dialer asked to call " + number + "; this phone opens nothing");
        }
    }

    /// <summary>
    /// Opens the mail app with a message to send.
    /// </summary>
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Phone.Print("mail app asked to write to " + string.Join(", ", message.To) + " \"" + message.Subject
                + "\"; this phone opens nothing\n" + message.Body);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// A mail to write.
    /// </summary>
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<string> Cc { get; set; } = new List<string>();
    }

    public enum EmailBodyFormat
    {
        PlainText = 0,
        Html = 1
    }

    /// <summary>
    /// Thrown where the phone lacks a feature.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The phone's vibrator.
    /// </summary>
    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration)
        {
            Phone.Print("vibrates for " + duration.TotalMilliseconds + " ms");
        }
    }

    /// <summary>
    /// The phone's screen.
    /// </summary>
    public static class DeviceDisplay
    {
        static bool keepScreenOn;

        /// <summary>
        /// Whether the screen stays on while the app runs.
        /// </summary>
        public static bool KeepScreenOn
        {
            get => keepScreenOn;
            set
            {
                keepScreenOn = value;
                Phone.Print(value ? "keeps the screen on" : "lets the screen turn off");
            }
        }
    }

    /// <summary>
    /// The phone's permissions (the app imports it with using static only).
    /// </summary>
    public static class Permissions
    {
    }
}
