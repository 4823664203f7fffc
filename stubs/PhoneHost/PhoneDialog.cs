// Stand-in for the phone's dialog windows (the Android platform's alert, action sheet and prompt): see Phone.cs.
using System.Collections.Generic;
using System.Linq;

namespace PhoneHost
{
    /// <summary>
    /// A dialog the app showed: an alert, an action sheet or a prompt, and the answer the phone gave.
    /// </summary>
    public sealed class PhoneDialog
    {
        internal PhoneDialog(string kind, string title, string message, IEnumerable<string> buttons, string cancel)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToArray();
            Cancel = cancel;
        }

        /// <summary>
        /// "alert", "action sheet" or "prompt".
        /// </summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// The buttons, in the order shown.
        /// </summary>
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// The button that cancels (null for none).
        /// </summary>
        public string Cancel { get; }

        /// <summary>
        /// The button tapped (for a prompt, the text typed; null when cancelled).
        /// </summary>
        public string Answer { get; internal set; }

        public override string ToString()
        {
            return Kind + " \"" + Title + "\": " + Message + " [" + string.Join(" | ", Buttons) + "] -> "
                + (Answer == null ? "cancelled" : "\"" + Answer + "\"");
        }
    }
}
