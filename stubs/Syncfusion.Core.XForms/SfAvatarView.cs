// Stand-in for Syncfusion's SfAvatarView (Syncfusion.Core.XForms): shows the initials of its
// AvatarName in a label.
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
    public enum AvatarShape
    {
        Square,
        Circle,
        Custom
    }

    public enum AvatarSize
    {
        ExtraLarge,
        Large,
        Medium,
        Small,
        ExtraSmall
    }

    public enum ContentType
    {
        Default,
        Initials,
        AvatarCharacter,
        Custom,
        Group
    }

    public enum InitialsType
    {
        SingleCharacter,
        DoubleCharacter
    }

    /// <summary>
    /// A label with the first letter (or first two words' letters) of AvatarName.
    /// </summary>
    public class SfAvatarView : ContentView
    {
        public static readonly BindableProperty AvatarNameProperty =
            BindableProperty.Create(nameof(AvatarName), typeof(string), typeof(SfAvatarView), null,
                propertyChanged: (b, o, n) => ((SfAvatarView)b).UpdateInitials());

        public static readonly BindableProperty InitialsColorProperty =
            BindableProperty.Create(nameof(InitialsColor), typeof(Color), typeof(SfAvatarView), Color.Default,
                propertyChanged: (b, o, n) => ((SfAvatarView)b).initials.TextColor = (Color)n);

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfAvatarView), FontAttributes.None,
                propertyChanged: (b, o, n) => ((SfAvatarView)b).initials.FontAttributes = (FontAttributes)n);

        readonly Label initials = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        public SfAvatarView()
        {
            Content = initials;
        }

        public string AvatarName
        {
            get => (string)GetValue(AvatarNameProperty);
            set => SetValue(AvatarNameProperty, value);
        }

        public Color InitialsColor
        {
            get => (Color)GetValue(InitialsColorProperty);
            set => SetValue(InitialsColorProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        /// <summary>
        /// AvatarShape, AvatarSize and ContentType are stored and never read here, so this stub
        /// shows initials with no shape or size applied; Syncfusion's SfAvatarView uses them to
        /// draw the avatar, and shows initials only for ContentType Initials.
        /// </summary>
        public AvatarShape AvatarShape { get; set; }

        public AvatarSize AvatarSize { get; set; }

        public ContentType ContentType { get; set; }

        public InitialsType InitialsType
        {
            get => initialsType;
            set { initialsType = value; UpdateInitials(); }
        }

        InitialsType initialsType;

        void UpdateInitials()
        {
            var words = (AvatarName ?? "").Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            var count = InitialsType == InitialsType.SingleCharacter ? 1 : 2;
            initials.Text = new string(words.Take(count).Select(w => char.ToUpper(w[0])).ToArray());
        }
    }
}
