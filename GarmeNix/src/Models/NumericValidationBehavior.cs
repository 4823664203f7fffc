/*
 * Entry behavior that hooks TextChanged on attach and unhooks it on detach, so the handler keeps
 * no detached Entry alive.
 */
using System.Linq;
using Xamarin.Forms;

namespace GarmeNix.Models
{
    public class NumericValidationBehavior : Behavior<Entry>
    {

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Empty or whitespace-only text is left as is.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {

                // If any character is not a digit, the last character is dropped, treating it as
                // the one just typed: "12a" becomes "12". char.IsDigit also accepts non-ASCII
                // Unicode digits.
                bool isValid = args.NewTextValue.ToCharArray().All(x => char.IsDigit(x)); //Make sure all characters are numbers
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
