// Stand-in for Syncfusion's SfChart (Syncfusion.SfChart.XForms): holds its axes, series, colour
// model and data markers, with the chart's binding context and resources passed down to them, so
// their bindings (a series' ItemsSource, an axis' Minimum) resolve. It draws nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ChartColorPalette
    {
        Pineapple,
        TomotoSpectrum
    }

    public enum EdgeLabelsDrawingMode
    {
        Shift
    }

    public enum NumericalPadding
    {
        Additional
    }

    /// <summary>
    /// One stop of a gradient.
    /// </summary>
    public class ChartGradientStop
    {
        public Color Color { get; set; }

        public double Offset { get; set; }
    }

    /// <summary>
    /// A linear gradient from StartPoint to EndPoint through its stops.
    /// </summary>
    public class ChartGradientColor
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public ObservableCollection<ChartGradientStop> GradientStops { get; } = new ObservableCollection<ChartGradientStop>();
    }

    /// <summary>
    /// The colours the chart or a series paints with.
    /// </summary>
    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }

        public ObservableCollection<ChartGradientColor> CustomGradientColors { get; } = new ObservableCollection<ChartGradientColor>();
    }

    /// <summary>
    /// The look of a data marker's label.
    /// </summary>
    public class DataMarkerLabelStyle
    {
        public Color BackgroundColor { get; set; }

        public string LabelFormat { get; set; }

        public double OffsetY { get; set; }
    }

    /// <summary>
    /// The marker and label drawn at each data point of a series.
    /// </summary>
    public class ChartDataMarker
    {
        public Color MarkerBorderColor { get; set; }

        public double MarkerBorderWidth { get; set; }

        public Color MarkerColor { get; set; }

        public double MarkerHeight { get; set; }

        public double MarkerWidth { get; set; }

        public bool ShowLabel { get; set; }

        public bool ShowMarker { get; set; }

        public DataMarkerLabelStyle LabelStyle { get; set; }
    }

    /// <summary>
    /// A value axis.
    /// </summary>
    public class NumericalAxis : Element
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(NumericalAxis), null);

        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(NumericalAxis), true);

        public double? Minimum
        {
            get => (double?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public EdgeLabelsDrawingMode EdgeLabelsDrawingMode { get; set; }

        public NumericalPadding RangePadding { get; set; }

        public bool ShowMajorGridLines { get; set; } = true;
    }

    /// <summary>
    /// A series of points read from ItemsSource through XBindingPath and YBindingPath.
    /// </summary>
    public class SplineAreaSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SplineAreaSeries), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool EnableAnimation { get; set; }

        public Color StrokeColor { get; set; }

        public double StrokeWidth { get; set; }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        public ChartDataMarker DataMarker { get; set; }

        public ChartColorModel ColorModel { get; set; }
    }

    /// <summary>
    /// A chart: its axes and series.
    /// </summary>
    public class SfChart : View
    {
        public static readonly BindableProperty PrimaryAxisProperty =
            BindableProperty.Create(nameof(PrimaryAxis), typeof(NumericalAxis), typeof(SfChart), null,
                propertyChanged: (b, o, n) => ((SfChart)b).Adopt((Element)n));

        public static readonly BindableProperty SecondaryAxisProperty =
            BindableProperty.Create(nameof(SecondaryAxis), typeof(NumericalAxis), typeof(SfChart), null,
                propertyChanged: (b, o, n) => ((SfChart)b).Adopt((Element)n));

        public SfChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (Element series in e.NewItems)
                    {
                        Adopt(series);
                    }
                }
            };
        }

        public NumericalAxis PrimaryAxis
        {
            get => (NumericalAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public NumericalAxis SecondaryAxis
        {
            get => (NumericalAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        public ObservableCollection<SplineAreaSeries> Series { get; } = new ObservableCollection<SplineAreaSeries>();

        public ChartColorModel ColorModel { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Adopt(PrimaryAxis);
            Adopt(SecondaryAxis);
            foreach (var series in Series)
            {
                Adopt(series);
            }
        }

        /// <summary>
        /// Makes an axis or a series a child of the chart: it takes the chart's binding context and
        /// resources.
        /// </summary>
        void Adopt(Element element)
        {
            if (element != null)
            {
                element.Parent = this;
                SetInheritedBindingContext(element, BindingContext);
            }
        }
    }
}
