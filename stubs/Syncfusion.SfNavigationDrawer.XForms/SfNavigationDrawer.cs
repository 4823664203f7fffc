// Stand-in for Syncfusion's SfNavigationDrawer (Syncfusion.SfNavigationDrawer.XForms): shows its
// ContentView; opened (IsOpen), it lays a panel of DrawerWidth holding the drawer's
// header and content views over the chosen side, and closing it raises DrawerClosing, which may
// cancel it.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNavigationDrawer.XForms
{
    /// <summary>
    /// The side the drawer comes from.
    /// </summary>
    public enum Position
    {
        Left,
        Right
    }

    /// <summary>
    /// The arguments of DrawerClosing: set Cancel to keep the drawer open.
    /// </summary>
    public class CancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A main view with a drawer panel that opens over one side.
    /// </summary>
    [ContentProperty("ContentView")]
    public class SfNavigationDrawer : Grid
    {
        public static readonly BindableProperty ContentViewProperty =
            BindableProperty.Create(nameof(ContentView), typeof(View), typeof(SfNavigationDrawer), null,
                propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).OnContentViewChanged((View)o, (View)n));

        public static readonly BindableProperty DrawerHeaderViewProperty =
            BindableProperty.Create(nameof(DrawerHeaderView), typeof(View), typeof(SfNavigationDrawer), null,
                propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).header.Content = (View)n);

        public static readonly BindableProperty DrawerContentViewProperty =
            BindableProperty.Create(nameof(DrawerContentView), typeof(View), typeof(SfNavigationDrawer), null,
                propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).body.Content = (View)n);

        public static readonly BindableProperty DrawerWidthProperty =
            BindableProperty.Create(nameof(DrawerWidth), typeof(double), typeof(SfNavigationDrawer), 200d,
                propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).drawer.WidthRequest = (double)n);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(SfNavigationDrawer), Position.Left,
                propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).PlaceDrawer());

        /// <summary>
        /// In this stub, setting IsOpen only shows or hides the drawer panel at once, and nothing
        /// but IsOpen opens or closes it; Syncfusion's drawer slides the panel in and out with an
        /// animation, and a swipe or a tap outside the panel can also open or close it.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfNavigationDrawer), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).drawer.IsVisible = (bool)n,
                coerceValue: (b, v) => ((SfNavigationDrawer)b).MayChange((bool)v));

        readonly ContentView header = new ContentView();
        readonly ContentView body = new ContentView();
        readonly StackLayout drawer;

        public SfNavigationDrawer()
        {
            drawer = new StackLayout { Spacing = 0, IsVisible = false, WidthRequest = DrawerWidth, Children = { header, body } };
            PlaceDrawer();
            Children.Add(drawer);
        }

        public event EventHandler<CancelEventArgs> DrawerClosing;

        public View ContentView
        {
            get => (View)GetValue(ContentViewProperty);
            set => SetValue(ContentViewProperty, value);
        }

        public View DrawerHeaderView
        {
            get => (View)GetValue(DrawerHeaderViewProperty);
            set => SetValue(DrawerHeaderViewProperty, value);
        }

        public View DrawerContentView
        {
            get => (View)GetValue(DrawerContentViewProperty);
            set => SetValue(DrawerContentViewProperty, value);
        }

        public double DrawerWidth
        {
            get => (double)GetValue(DrawerWidthProperty);
            set => SetValue(DrawerWidthProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Whether the drawer is open.
        /// </summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Asks DrawerClosing before an open drawer closes; a cancel keeps it open.
        /// </summary>
        bool MayChange(bool open)
        {
            if (open || !IsOpen)
            {
                return open;
            }
            var args = new CancelEventArgs();
            DrawerClosing?.Invoke(this, args);
            return args.Cancel;
        }

        void OnContentViewChanged(View oldView, View newView)
        {
            if (oldView != null)
            {
                Children.Remove(oldView);
            }
            if (newView != null)
            {
                Children.Insert(0, newView);
            }
        }

        void PlaceDrawer()
        {
            drawer.HorizontalOptions = Position == Position.Right ? LayoutOptions.End : LayoutOptions.Start;
        }
    }
}
