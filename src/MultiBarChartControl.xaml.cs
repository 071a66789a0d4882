/*
 * Draws a WPF bar chart in which each sample holds one entry per series, laid out as bar groups
 * along X with value ticks along Y. Every dependency property uses its coerce callback as a change
 * hook that copies the value into a private field or straight onto a named child element, and the
 * constructor coerces each one once so the defaults land there too. SetData stores the series,
 * finds the overall value range and rounds its edges, then RefreshChart clears the canvases, fills
 * the legend and calls DrawBlankChart, which measures labels, sizes the chart canvas and draws the
 * border, grid, ticks and labels. Only when that succeeds are the bars and the notification line
 * added, both placed through TransformFromDataToScreenSpace with the sizes DrawBlankChart has just
 * stored. Values kept in fields, such as colours, patterns, bar type and tick spacing, only show
 * on the next rebuild, which comes from SetData, NotificationValue, the Loaded handler or the
 * grid1 size-change handler.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlneVel
{
    public partial class MultiBarChartControl : UserControl
    {
        #region Public Members

        /// <summary>
        /// Defaults to a transparent brush; the coerce callback stores it for DrawBlankChart, which
        /// paints it onto chartCanvas on each rebuild.
        /// </summary>
        public static readonly DependencyProperty ChartBackgroundColorProperty =
            DependencyProperty.Register("ChartBackgroundColor", typeof(Brush), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(Brushes.Transparent, null, CoerceChartBackgroundColorValue));

        /// <summary>
        /// The registered default "Title" reaches bctTitle through the constructor's CoerceValue
        /// call, not through any XAML text.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register("TitleText", typeof(string), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata("Title", null, CoerceTitleTextValue));

        public static readonly DependencyProperty XAxisTextProperty =
            DependencyProperty.Register("XAxisText", typeof(string), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata("X Axis", null, CoerceXAxisTextValue));

        public static readonly DependencyProperty YAxisTextProperty =
            DependencyProperty.Register("YAxisText", typeof(string), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata("Y Axis", null, CoerceYAxisTextValue));

        public static readonly DependencyProperty TitleStyleProperty =
            DependencyProperty.Register("TitleStyle", typeof(Style), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(null, null, CoerceTitleStyleValue));

        public static readonly DependencyProperty XAxisStyleProperty =
            DependencyProperty.Register("XAxisStyle", typeof(Style), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(null, null, CoerceXAxisStyleValue));

        public static readonly DependencyProperty YAxisStyleProperty =
            DependencyProperty.Register("YAxisStyle", typeof(Style), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(null, null, CoerceYAxisStyleValue));

        /// <summary>
        /// Grid lines read this property through a binding rather than the stored field, so
        /// toggling it shows or hides the existing lines without a rebuild.
        /// </summary>
        public static readonly DependencyProperty ShowGridLinesProperty =
            DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(true, null, CoerceShowGridLinesValue));

        public static readonly DependencyProperty GridLineColorProperty =
            DependencyProperty.Register("GridLineColor", typeof(Brush), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(Brushes.Black, null, CoerceGridLineColorValue));

        /// <summary>
        /// The enum value is cast to int and used as an index into _strokes, so it must fall within
        /// that array's four entries.
        /// </summary>
        public static readonly DependencyProperty GridLinePatternProperty =
            DependencyProperty.Register("GridLinePattern", typeof(LinePattern), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(LinePattern.DashDot, null, CoerceGridLinePatternValue));

        /// <summary>
        /// Only Vertical and VerticalStack are handled by DrawDataSeries; any other value draws
        /// axes and grid but no bars.
        /// </summary>
        public static readonly DependencyProperty BarTypeProperty =
            DependencyProperty.Register("BarType", typeof(BarType), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(BarType.Vertical, null, CoerceBarTypeValue));

        /// <summary>
        /// Sets the step between Y labels and between horizontal grid lines, and the headroom
        /// SetData adds when the data maximum lands exactly on a multiple of ten. It must be
        /// positive, because the label and grid loops in DrawBlankChart only end by stepping past
        /// the range edge.
        /// </summary>
        public static readonly DependencyProperty YTickDeltaProperty =
            DependencyProperty.Register("YTickDelta", typeof(double), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(2.0, null, CoerceYTickDeltaValue));

        public static readonly DependencyProperty NotificationLineColorProperty =
            DependencyProperty.Register("NotificationLineColor", typeof(Brush), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(Brushes.Black, null, CoerceNotificationLineColorValue));

        public static readonly DependencyProperty NotificationLinePatternProperty =
            DependencyProperty.Register("NotificationLinePattern", typeof(LinePattern), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(LinePattern.DashDot, null, CoerceNotificationLinePatternValue));

        /// <summary>
        /// Passed to string.Format with the notification value as argument {0}, so the default
        /// shows the bare number.
        /// </summary>
        public static readonly DependencyProperty NotificationTooltipFormatPatternProperty =
            DependencyProperty.Register("NotificationTooltipFormatPattern", typeof(string), typeof(MultiBarChartControl), 
                new FrameworkPropertyMetadata("{0}", null, CoerceNotificationTooltipFormatPatternValue));

        /// <summary>
        /// Registered as ShowLegend but exposed through the LegendVisibility wrapper; the coerce
        /// callback forwards each value to the Legend instance.
        /// </summary>
        public static readonly DependencyProperty ShowLegendProperty =
            DependencyProperty.Register("ShowLegend", typeof(Legend.LegendVisibility), typeof(MultiBarChartControl),
                new FrameworkPropertyMetadata(Legend.LegendVisibility.Visible, null, CoerceShowLegendValue));

        /// <summary>
        /// Dash arrays indexed by LinePattern. The empty collection at index 0 draws a solid line,
        /// and the others alternate dash and gap lengths in units of stroke thickness. The array is
        /// static, so every line of every chart shares these collections.
        /// </summary>
        private static readonly DoubleCollection[] _strokes = new DoubleCollection[]
        {
            new DoubleCollection(), new DoubleCollection(new double[] { 4, 3 }), new DoubleCollection(new double[] { 1, 2 }),
            new DoubleCollection(new double[] { 4, 2, 1, 2})
        };

        public MultiBarChartControl()
        {
            // Must run before any CoerceValue call, because several coerce callbacks write into
            // named elements such as bctTitle that InitializeComponent creates.
            InitializeComponent();

            // Built before the coerce calls because CoerceShowLegendValue writes to _legend and
            // would dereference null otherwise.
            _legend = new Legend(legendCanvas);

            // WPF runs a coerce callback only when a value is set, never for the registered
            // default, so each default is pushed through its own callback here.
            CoerceValue(ChartBackgroundColorProperty);
            CoerceValue(TitleTextProperty);
            CoerceValue(XAxisTextProperty);
            CoerceValue(YAxisTextProperty);
            CoerceValue(TitleStyleProperty);
            CoerceValue(XAxisStyleProperty);
            CoerceValue(YAxisStyleProperty);
            CoerceValue(ShowGridLinesProperty);
            CoerceValue(GridLineColorProperty);
            CoerceValue(GridLinePatternProperty);
            CoerceValue(BarTypeProperty);
            CoerceValue(YTickDeltaProperty);
            CoerceValue(NotificationLineColorProperty);
            CoerceValue(NotificationLinePatternProperty);
            CoerceValue(NotificationTooltipFormatPatternProperty);
            CoerceValue(ShowLegendProperty);
        }

        public Brush ChartBackgroundColor
        {
            get
            {
                return (Brush)GetValue(ChartBackgroundColorProperty);
            }
            set
            {
                SetValue(ChartBackgroundColorProperty, value);
            }
        }
        /// <summary>
        /// Returns the value unchanged and only records it; the canvas background changes at the
        /// next DrawBlankChart, not here.
        /// </summary>
        private static object CoerceChartBackgroundColorValue(DependencyObject element, object value)
        {
            Brush result = (Brush)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._chartBackgroundColor = result;

            return result;
        }

        public string TitleText
        {
            get
            {
                return (string)GetValue(TitleTextProperty);
            }
            set
            {
                SetValue(TitleTextProperty, value);
            }
        }
        /// <summary>
        /// Writes the text into bctTitle at once, so a new title shows without a rebuild. Whether
        /// an empty title is collapsed is only decided again in DrawBlankChart.
        /// </summary>
        private static object CoerceTitleTextValue(DependencyObject element, object value)
        {
            string result = (string)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control.bctTitle.Text = result;

            return result;
        }

        public string XAxisText
        {
            get
            {
                return (string)GetValue(XAxisTextProperty);
            }
            set
            {
                SetValue(XAxisTextProperty, value);
            }
        }
        /// <summary>
        /// Applied directly to the X axis caption, with no rebuild needed.
        /// </summary>
        private static object CoerceXAxisTextValue(DependencyObject element, object value)
        {
            string result = (string)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control.bcaXAxis.Text = result;

            return result;
        }

        public string YAxisText
        {
            get
            {
                return (string)GetValue(YAxisTextProperty);
            }
            set
            {
                SetValue(YAxisTextProperty, value);
            }
        }
        /// <summary>
        /// Applied directly to the Y axis caption, the same way as the X axis text.
        /// </summary>
        private static object CoerceYAxisTextValue(DependencyObject element, object value)
        {
            string result = (string)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control.bcaYAxis.Text = result;

            return result;
        }

        public Style TitleStyle
        {
            get
            {
                return (Style)GetValue(TitleStyleProperty);
            }
            set
            {
                SetValue(TitleStyleProperty, value);
            }
        }
        /// <summary>
        /// Assigns the style to bctTitle immediately; with the registered default of null the title
        /// keeps its default look.
        /// </summary>
        private static object CoerceTitleStyleValue(DependencyObject element, object value)
        {
            Style result = (Style)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control.bctTitle.Style = result;

            return result;
        }

        public Style XAxisStyle
        {
            get
            {
                return (Style)GetValue(XAxisStyleProperty);
            }
            set
            {
                SetValue(XAxisStyleProperty, value);
            }
        }
        /// <summary>
        /// Forwarded to the X axis caption element as soon as it is set.
        /// </summary>
        private static object CoerceXAxisStyleValue(DependencyObject element, object value)
        {
            Style result = (Style)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control.bcaXAxis.Style = result;

            return result;
        }

        public Style YAxisStyle
        {
            get
            {
                return (Style)GetValue(YAxisStyleProperty);
            }
            set
            {
                SetValue(YAxisStyleProperty, value);
            }
        }
        /// <summary>
        /// Forwarded to the Y axis caption element as soon as it is set.
        /// </summary>
        private static object CoerceYAxisStyleValue(DependencyObject element, object value)
        {
            Style result = (Style)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control.bcaYAxis.Style = result;

            return result;
        }

        public bool ShowGridLines
        {
            get
            {
                return (bool)GetValue(ShowGridLinesProperty);
            }
            set
            {
                SetValue(ShowGridLinesProperty, value);
            }
        }
        /// <summary>
        /// Records the flag in _showGridLines; the visible state of drawn lines comes from the
        /// binding set up in DrawBlankChart.
        /// </summary>
        private static object CoerceShowGridLinesValue(DependencyObject element, object value)
        {
            bool result = (bool)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._showGridLines = result;

            return result;
        }
        /// <summary>
        /// Used as the binding path for grid line visibility, so it must equal the name
        /// ShowGridLinesProperty was registered with.
        /// </summary>
        private const string ShowGridLinesPropertyName = "ShowGridLines";

        public Brush GridLineColor
        {
            get
            {
                return (Brush)GetValue(GridLineColorProperty);
            }
            set
            {
                SetValue(GridLineColorProperty, value);
            }
        }
        /// <summary>
        /// The brush is read by BuildGridLine, so lines already drawn keep their old colour until
        /// the next rebuild.
        /// </summary>
        private static object CoerceGridLineColorValue(DependencyObject element, object value)
        {
            Brush result = (Brush)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._gridLineColor = result;

            return result;
        }

        public LinePattern GridLinePattern
        {
            get
            {
                return (LinePattern)GetValue(GridLinePatternProperty);
            }
            set { SetValue(GridLinePatternProperty, value); }
        }
        /// <summary>
        /// Stored for BuildGridLine, which turns it into a dash array through _strokes.
        /// </summary>
        private static object CoerceGridLinePatternValue(DependencyObject element, object value)
        {
            LinePattern result = (LinePattern)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._gridLinePattern = result;

            return result;
        }

        public BarType BarType
        {
            get
            {
                return (BarType)GetValue(BarTypeProperty);
            }
            set { SetValue(BarTypeProperty, value); }
        }
        /// <summary>
        /// Read only by DrawDataSeries, so a new bar type shows after the next rebuild.
        /// </summary>
        private static object CoerceBarTypeValue(DependencyObject element, object value)
        {
            BarType result = (BarType)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._barType = result;

            return result;
        }

        public double YTickDelta
        {
            get
            {
                return (double)GetValue(YTickDeltaProperty);
            }
            set
            {
                SetValue(YTickDeltaProperty, value);
            }
        }
        /// <summary>
        /// The new step changes labels and grid spacing at the next rebuild. The rounded value
        /// range is only recomputed in SetData, so headroom from an earlier step stays until
        /// SetData runs again.
        /// </summary>
        private static object CoerceYTickDeltaValue(DependencyObject element, object value)
        {
            double result = (double)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._yTickDelta = result;

            return result;
        }

        public Brush NotificationLineColor
        {
            get
            {
                return (Brush)GetValue(NotificationLineColorProperty);
            }
            set { SetValue(NotificationLineColorProperty, value); }
        }
        /// <summary>
        /// Stored for DrawNotificationLine, which reads it each time it builds the line.
        /// </summary>
        private static object CoerceNotificationLineColorValue(DependencyObject element, object value)
        {
            Brush result = (Brush)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._notificationLineColor = result;

            return result;
        }

        public LinePattern NotificationLinePattern
        {
            get
            {
                return (LinePattern)GetValue(NotificationLinePatternProperty);
            }
            set { SetValue(NotificationLinePatternProperty, value); }
        }
        /// <summary>
        /// Indexes _strokes when the notification line is built, under the same range rule as the
        /// grid pattern.
        /// </summary>
        private static object CoerceNotificationLinePatternValue(DependencyObject element, object value)
        {
            LinePattern result = (LinePattern)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._notificationLinePattern = result;

            return result;
        }

        public string NotificationTooltipFormatPattern
        {
            get
            {
                return (string)GetValue(NotificationTooltipFormatPatternProperty);
            }
            set { SetValue(NotificationTooltipFormatPatternProperty, value); }
        }
        /// <summary>
        /// Kept in a field so DrawNotificationLine can format the tooltip without reading the
        /// dependency property.
        /// </summary>
        private static object CoerceNotificationTooltipFormatPatternValue(DependencyObject element, object value)
        {
            string result = (string)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._notificationTooltipFormatPattern = result;

            return result;
        }

        public Legend.LegendVisibility LegendVisibility
        {
            get
            {
                return (Legend.LegendVisibility)GetValue(ShowLegendProperty);
            }
            set
            {
                SetValue(ShowLegendProperty, value);
            }
        }
        /// <summary>
        /// Works only because the constructor creates _legend before calling CoerceValue for this
        /// property.
        /// </summary>
        private static object CoerceShowLegendValue(DependencyObject element, object value)
        {
            Legend.LegendVisibility result = (Legend.LegendVisibility)value;

            MultiBarChartControl control = (MultiBarChartControl)element;

            control._legend.Visibility = result;

            return result;
        }
        private const string ShowLegendPropertyName = "ShowLegend";

        /// <summary>
        /// A plain CLR property, not a dependency property, so it cannot be bound. Each set
        /// rebuilds the whole chart; NaN, the initial value, means no notification line is drawn.
        /// </summary>
        public double NotificationValue
        {
            get
            {
                return _notificationValue;
            }
            set 
            { 
                _notificationValue = value;

                RefreshChart();
            }
        }

        /// <summary>
        /// Call this before expecting a drawn chart: the value range computed here is reused by
        /// every later refresh until the next call. The Y step used for headroom is the one current
        /// at call time.
        /// </summary>
        public void SetData(BarChartSeriesDefinition seriesDefinition, Brush legendBackground)
        {
            _seriesData = seriesDefinition;
            _legend.LegendBackgroundColor = legendBackground;

            // Start from opposite extremes so the first entry read replaces both bounds. When the
            // loop is skipped the two stay unequal, and the SampleCount check in DrawBlankChart is
            // what stops drawing.
            _yMax = double.MinValue;
            _yMin = double.MaxValue;

            if (_seriesData != null && _seriesData.SeriesCount > 0)
            {
                // Every entry of every sample counts, whatever the series count, and each entry
                // contributes both its YMin and its YMax.
                for (int x = 0; x < _seriesData.SampleCount; x++)
                {
                    var sample = _seriesData.Samples[x];

                    for (int y = 0; y < sample.Entries.Length; y++)
                    {
                        var entry = sample.Entries[y];

                        if (_yMin > entry.YMin)
                            _yMin = entry.YMin;

                        if (_yMax < entry.YMax)
                            _yMax = entry.YMax;
                    }
                }

                // The chart edges snap to multiples of 10, not of the Y step. With data from 0 to
                // 37 and a step of 2, the top becomes ceil(3.7)*10 = 40; had the maximum been
                // exactly 40 it would become 42, giving one step of headroom.
                double roundingDelta = 10;
                double adjustedSpacing = _yTickDelta;
                _yMax = AdjustValueForChartEdges(_yMax, roundingDelta, adjustedSpacing, true);
                // Spacing 0 here means a minimum already on a multiple of 10 stays where it is:
                // data starting at 0 keeps 0, while 3 floors to 0 and -3 floors to -10.
                _yMin = AdjustValueForChartEdges(_yMin, roundingDelta, 0, false);
            }

            RefreshChart();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Length of every tick mark and the margin between the chart canvas, its labels and the
        /// parent's top edge.
        /// </summary>
        private const double _tickOffset = 5;

        /// <summary>
        /// Overwritten by the constructor's coercion with the registered default of 2, so 1 is
        /// never used for drawing.
        /// </summary>
        private double _yTickDelta = 1;

        // Grid
        private Brush _chartBackgroundColor;
        private Brush _gridLineColor;
        private LinePattern _gridLinePattern;
        private bool _showGridLines = true;
        private BarType _barType;

        // Notification
        private Brush _notificationLineColor;
        /// <summary>
        /// NaN marks that no notification value has been given; DrawNotificationLine tests for it
        /// before drawing.
        /// </summary>
        private double _notificationValue = double.NaN;
        private LinePattern _notificationLinePattern;
        private string _notificationTooltipFormatPattern = "{0}";

        // Chart info
        private double _yMin;
        /// <summary>
        /// _yMin and _yMax are written only by SetData and define the value range every transform
        /// and label loop uses.
        /// </summary>
        private double _yMax;
        /// <summary>
        /// _parentSize, _chartHeight and _chartWidth are recomputed by each DrawBlankChart run and
        /// read afterwards by the bar and notification drawing.
        /// </summary>
        private Size _parentSize;
        private double _chartHeight;
        private double _chartWidth;

        /// <summary>
        /// Starts as an empty definition so a Loaded or resize refresh before SetData finds zero
        /// samples and stops after the legend.
        /// </summary>
        private BarChartSeriesDefinition _seriesData = new BarChartSeriesDefinition();
        private Legend _legend;

        /// <summary>
        /// Both layout handlers go through here; it rebuilds everything, including label
        /// measurement, since sizes feed all positions.
        /// </summary>
        private void RefreshSize()
        {
            RefreshChart();
        }

        /// <summary>
        /// Nothing calls this int overload. SetData uses the double overload.
        /// </summary>
        private int AdjustValueForChartEdges(int val, int delta, int spacing, bool isUpperPartOfAxis)
        {
            // Calculate the min and max values of the chart based on task-specific logic, i.e.
            //  1. value is exactly on multiple -> add spacing
            //  2. value is not on multiple -> round to next closest multiple
            int next;
            // The cast to double before dividing keeps the fractional part for Ceiling and Floor:
            // 37 / 10 becomes 3.7, ceiling 4, times 10 gives 40.
            if (isUpperPartOfAxis)
            {
                next = (int)System.Math.Ceiling((double)val / delta) * delta;
            }
            else
            {
                next = (int)System.Math.Floor((double)val / delta) * delta;
            }

            if (val == next)
            {
                next += spacing;
            }

            return next;
        }

        /// <summary>
        /// Rounds a range edge outward to a multiple of delta, then pushes it further by spacing
        /// when it already sat on one. Upper edges round up and lower edges round down, so the data
        /// always fits inside the result.
        /// </summary>
        private double AdjustValueForChartEdges(double val, double delta, double spacing, bool isUpperPartOfAxis)
        {
            // Calculate the min and max values of the chart based on task-specific logic, i.e.
            //  1. value is exactly on multiple -> add spacing
            //  2. value is not on multiple -> round to next closest multiple
            double next;
            // For an upper edge of 37 with delta 10, 37 / 10 = 3.7 rounds up to 4, giving 40.
            if (isUpperPartOfAxis)
            {
                next = System.Math.Ceiling(val / delta) * delta;
            }
            else
            {
                // Floor rounds toward negative infinity, so a lower edge of -3 gives -10 rather
                // than 0.
                next = System.Math.Floor(val / delta) * delta;
            }

            // This exact comparison succeeds for whole multiples such as 40 / 10 = 4 * 10, so data
            // ending at 40 gets the spacing added.
            if (val == next)
            {
                next += spacing;
            }

            return next;
        }

        private Point TransformFromDataToScreenSpace(Point pt)
        {
            // Convert a point from the coordinate space where it is charted on the bounded rectangle, to the coordinate
            // space for displaying the point on the widget surface.  This includes scaling and shifting.
            // Inputs: Point in data coordinate space where the Y coordinate represents the actual value (as opposed to bar height)
            // Return: Point in screen space where the Y coordinate maps the bar heights, including shifting to be greater than or equal to zero

            // As in, X values are sample index, Y values are data values.  (X,Y) = point to plot on the graph
            // in the space where the data is represented, in actual data values.  Remove this level of abstraction
            // and map it to the appropriate scaled space for displaying on the widget.

            double xSpan = _seriesData.SampleCount + 1;
            // ySpan is zero when _yMin equals _yMax. In that case every point collapses to the
            // origin. DrawBlankChart returns false first for that case.
            double ySpan = _yMax - _yMin;

            // X runs over slots 0 to SampleCount + 1, where the two outermost slots are the chart
            // edges and sample i sits at slot i + 1. With 4 samples and a width of 500, each slot
            // is 100 wide. With values 0 to 40 and a height of 360, the value 10 maps to 90 above
            // the bottom, which callers flip to canvas Y 270.
            if (xSpan != 0 && ySpan != 0)
            {
                pt.X = (pt.X * _chartWidth) / xSpan;
                // The Y result is a height above the bottom edge, not a canvas coordinate. Callers
                // flip it with _chartHeight - Y.
                pt.Y = ((pt.Y - _yMin) * _chartHeight) / ySpan;
            }
            else
            {
                // Returning the origin keeps callers from dividing by zero; no chart area exists
                // to place the point in.
                pt.X = pt.Y = 0;
            }

            return pt;
        }

        private void RefreshChart()
        {
            // Build a chart which spans the canvas (screen space)
            // Labels and grid lines use actual values (bar group and bar sizes)
            // Grid lines, ticks, and labels are inside the rectangle

            // Clear all previously drawn objects, keeping the chart canvas itself.
            legendCanvas.Children.Clear();
            // chartCanvas holds the border, grid lines, Y ticks, bars and notification line, so
            // all of them vanish here and are rebuilt below.
            chartCanvas.Children.Clear();
            // X ticks, rotated X labels and Y labels are appended to parentCanvas after its first
            // child; without this removal every refresh would add another set on top of the last.
            parentCanvas.Children.RemoveRange(1, parentCanvas.Children.Count - 1);

            // The legend is drawn even when there are no samples, and left empty without data.
            _legend.PopulateLegend(_seriesData?.SeriesDefinition);

            // The series and the threshold line are drawn only after the blank chart has set
            // _chartWidth and _chartHeight, because they depend on those values.
            if (DrawBlankChart())
            {
                DrawDataSeries();
                // Added after the bars, so with the same default ZIndex the notification line
                // renders above them while the border, at ZIndex 10, stays on top of both.
                DrawNotificationLine();
            }
        }

        /// <summary>
        /// Draws the x/y axes, stroke box, etc without the data lines and other drawables.
        /// </summary>
        /// <returns>True if the chart was drawn.  False if not.</returns>
        private bool DrawBlankChart()
        {
            // An empty or flat data range draws nothing, not even the notification line.
            if (_seriesData == null || _seriesData.SampleCount == 0 || _yMin == _yMax)
            {
                // Nothing to draw
                return false;
            }
            
		    // Holds the rotated X labels in sample order, so the tick loop can pick the label for
		    // slot j as element j - 1.
		    var textBlocks = new List<TextBlock>();
            // Keyed by label value so the tick loop gets both the value to place and its measured
            // block. The keys stay distinct because each pass lowers the value by a positive step.
            var yTextBlocks = new Dictionary<double, TextBlock>();
            double xMaxWidth = 0;
            double xMaxHeight = 0;
            double yMaxWidth = 0;
            double yMaxHeight = 0;

            // Applied here instead of in the coerce callback, so a background change only shows
            // once the chart is rebuilt.
            chartCanvas.Background = _chartBackgroundColor;

            // Hide the title if no title
            bctTitle.Visibility = (string.IsNullOrEmpty(bctTitle.Text)) ? Visibility.Collapsed : Visibility.Visible;

            // Measure the parent canvas and take its size.
            parentCanvas.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // ActualWidth and ActualHeight come from the last completed layout pass, not from this
            // Measure call. Before the first layout they are 0, which leaves no room for the chart
            // and returns false below.
            _parentSize = new Size(parentCanvas.ActualWidth, parentCanvas.ActualHeight);

            // Determine the x tick offset, x axis label width, tallest label height, y tick offset,
            // y axis label width, tallest label width, and tallest label height.  These values
            // represent the linear dimensions of the chart 
            for (int j = 0; j < _seriesData.SampleCount; j++)
            {
                // The rotation is a LayoutTransform, so DesiredSize after Measure is the size of
                // the rotated bounding box, which is what the height reserve below needs.
                TextBlock tb = new TextBlock
                {
                    Text = _seriesData.Samples[j].XLabel,
                    LayoutTransform = new RotateTransform(-45, 0, 0)
                };
				textBlocks.Add(tb);

                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                Size size = tb.DesiredSize;
                if (xMaxWidth < size.Width)
                {
                    xMaxWidth = size.Width;
                }
                if (xMaxHeight < size.Height)
                {
                    xMaxHeight = size.Height;
                }
            }

            // Labels run from the top of the range down by the step until they pass the bottom.
            // With a range of 0 to 42 and a step of 2 this makes 22 labels: 42, 40, and so on down
            // to 0.
            double yValue = _yMax;
            while (yValue >= _yMin)
            {
                TextBlock tb = new TextBlock();

                // The label text is the double's default string form for the current culture.
                tb.Text = yValue.ToString();
                yTextBlocks.Add(yValue, tb);

                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                Size size = tb.DesiredSize;
                if (yMaxWidth < size.Width)
                {
                    yMaxWidth = size.Width;
                }
                if (yMaxHeight < size.Height)
                {
                    yMaxHeight = size.Height;
                }

                yValue -= _yTickDelta;
            }

            // yAxisLabelOffset is the gap above the chart; xAxisLabelOffset is the room the widest
            // Y label takes plus a tick gap, to the left of the chart.
            double yAxisLabelOffset = _tickOffset,
                   xAxisLabelOffset = yMaxWidth + _tickOffset;

            _chartWidth = _parentSize.Width - xAxisLabelOffset - _tickOffset;
            // The height subtracts the top offset, the tallest rotated X label and the tick
            // length. The width subtracts the widest Y label plus two tick offsets, the same as
            // the chart canvas's left shift. For example, a parent of 600×400 with Y labels 20
            // wide and X labels 30 high gives a chart of 570×360.
            _chartHeight = (_parentSize.Height - yAxisLabelOffset - xMaxHeight - _tickOffset);

            // Nothing to draw if the labels leave no room for the chart.
            if (_chartHeight <= 0 || _chartWidth <= 0)
            {
                return false;
            }

            // The chart canvas is shifted right by the label width plus two tick offsets and down
            // by one, so the Y labels fit on its left and the X ticks and labels fit below it.
            Canvas.SetLeft(chartCanvas, xAxisLabelOffset + _tickOffset);
            Canvas.SetTop(chartCanvas, _tickOffset);

            chartCanvas.Width = _chartWidth;
            chartCanvas.Height = _chartHeight;

            // Create border rectangle
            Rectangle rectChart = new Rectangle();
            rectChart.Stroke = Brushes.Black;
            // The border ends 10 units before the canvas's right edge, while grid lines and the
            // notification line still use the full _chartWidth.
            rectChart.Width = _chartWidth - 10; // Offset by the bezel
            rectChart.Height = _chartHeight;
            Panel.SetZIndex(rectChart, 10); // Ensure the bounding rectangle is on top
            chartCanvas.Children.Add(rectChart);
            Canvas.SetLeft(rectChart, 0);
            Canvas.SetTop(rectChart, 0);

            // Build the grid lines
            Binding b = new Binding {Path = new PropertyPath(ShowGridLinesPropertyName), Converter = new BoolToVisibleConverter()};

            // One Binding instance serves every grid line. Vertical lines sit at slots 0 through
            // SampleCount, passing through the centre of each bar group; the last slot is the
            // chart's right edge and gets no line.
            for (int j = 0; j <= _seriesData.SampleCount; j++)
            {
                // These Y values are not flipped with _chartHeight - Y, because a line from bottom
                // to top of the range covers the same full height either way.
                Point startPos = TransformFromDataToScreenSpace(new Point(j, _yMin));
                Point endPos = TransformFromDataToScreenSpace(new Point(j, _yMax));

                Line l = BuildGridLine(startPos, endPos);
                l.SetBinding(Line.VisibilityProperty, b);
                chartCanvas.Children.Add(l);
            }

            // Horizontal lines start one step above the minimum and stop before the maximum, so
            // none lies on the bottom or top edge of the chart area.
            double gridLineValue = _yMin + _yTickDelta;
            while (gridLineValue < _yMax)
            {
                Point startPos = TransformFromDataToScreenSpace(new Point(0, gridLineValue));
                Point endPos = TransformFromDataToScreenSpace(new Point(_seriesData.SampleCount + 1, gridLineValue));

                Line l = BuildGridLine(startPos, endPos);
                l.SetBinding(Line.VisibilityProperty, b);
                chartCanvas.Children.Add(l);

                gridLineValue += _yTickDelta;
            }

            // Set chart context to allow binding of options
            chartCanvas.DataContext = this;

            // Build the ticks
            for (int j = 0; j < _seriesData.SampleCount + 1; j++)
            {
                // X ticks live in parentCanvas, so the chart canvas's left offset is added to the
                // slot position. No top offset is added, so each tick spans from 5 above the
                // chart's bottom edge down to that edge, inside the chart rectangle.
                Point pt = TransformFromDataToScreenSpace(new Point(j, _yMin));
                double x = Canvas.GetLeft(chartCanvas) + pt.X;

                Line lineTick = new Line();
                lineTick.Stroke = Brushes.Black;
                lineTick.X1 = x;
                lineTick.Y1 = _chartHeight - pt.Y;
                lineTick.X2 = x;
                lineTick.Y2 = _chartHeight - pt.Y + _tickOffset;
                parentCanvas.Children.Add(lineTick);

                // Slot 0 is the left edge with no sample, so labels start at slot 1, which shows
                // sample 0.
                if (j > 0)
                {
                    TextBlock textBlock = textBlocks[j - 1];
                    Size size = textBlock.DesiredSize;

                    parentCanvas.Children.Add(textBlock);
                    // The rotated label sits three quarters of its bounding width left of the
                    // tick. Its top is two tick offsets below _chartHeight, one offset below the
                    // chart's bottom edge in parent coordinates.
                    Canvas.SetLeft(textBlock, x - ((3.0/4.0) * size.Width));
                    Canvas.SetTop(textBlock, _chartHeight + (2 * _tickOffset));
                }
            }

            // Build the ticks
            foreach (var keyValuePair in yTextBlocks)
            {
                double labelValue = keyValuePair.Key;
                TextBlock textBlock = keyValuePair.Value;
                // X is 0 here, so each Y tick starts at the chart's left edge and reaches
                // _tickOffset into it.
                Point pt = TransformFromDataToScreenSpace(new Point(0, labelValue));

                Line lineTick = new Line();
                lineTick.Stroke = Brushes.Black;
                lineTick.X1 = pt.X;
                lineTick.Y1 = _chartHeight - pt.Y;
                lineTick.X2 = pt.X + _tickOffset;
                lineTick.Y2 = _chartHeight - pt.Y;
                chartCanvas.Children.Add(lineTick);

                Size size = textBlock.DesiredSize;
                parentCanvas.Children.Add(textBlock);
                // Every label but the top one is lifted by half its height to centre it on its
                // tick. The top value maps to the full height, so centring would give a top of
                // minus half the label height, above the parent canvas.
                double yOffset = (labelValue == _yMax) ? 0 : (size.Height / 2);
                // Placing the right edge _chartWidth from the parent's right edge lines the labels
                // up against the chart's left edge: a 600-wide parent with a 570-wide chart gives
                // a right edge at 30, where the chart canvas begins.
                Canvas.SetRight(textBlock, _chartWidth);
                Canvas.SetTop(textBlock, _chartHeight - pt.Y - yOffset);
            }

            // Done
            return true;
        }

        /// <summary>
        /// Reads the current grid colour and pattern, so lines built earlier keep the values that
        /// applied when they were drawn.
        /// </summary>
        private Line BuildGridLine(Point start, Point end)
        {
            Line line = new Line();
            line.Stroke = _gridLineColor;
            line.StrokeThickness = 1;

            line.StrokeDashArray = _strokes[(int)_gridLinePattern];

            line.X1 = start.X;
            line.Y1 = start.Y;
            line.X2 = end.X;
            line.Y2 = end.Y;

            return line;
        }

        private void DrawDataSeries()
        {
            // No series means no bars to draw; the axes and grid have already been drawn.
            int seriesCount = _seriesData.SeriesCount;
            if (seriesCount == 0)
            {
                return;
            }

            // Each slot is (seriesCount + 1) bar widths wide, so a full group leaves one bar width
            // of gap. With a width of 500, 4 samples and 2 series, bars are 500 / (5 * 3) ≈ 33.3
            // wide within 100-wide slots.
            double barWidth =
                _chartWidth /
                ((_seriesData.SampleCount + 1) * //sample count
                (seriesCount + 1)); //bar count
            
            // Any other BarType value falls through both cases and draws no bars.
            switch(_barType)
            {
                case BarType.Vertical:
                    DrawVerticalBars(seriesCount, barWidth);
                    break;
                case BarType.VerticalStack:
                    DrawVerticalStackBar(seriesCount, barWidth);
                    break;
            }
        }

        /// <summary>
        /// Looks up entries by series index, so each sample's Entries must hold at least
        /// SeriesCount items.
        /// </summary>
        private void DrawVerticalBars(int seriesCount, double barWidth)
        {
            // Draw the samples and data
            for (int sampleIndex = 0; sampleIndex < _seriesData.SampleCount; sampleIndex++)
            {
                BarChartGroupEntry sample = _seriesData.Samples[sampleIndex];

                for (int seriesIndex = 0; seriesIndex < _seriesData.SeriesCount; seriesIndex++ )
                {
                    BarChartSeriesAppearance series = _seriesData.SeriesDefinition[seriesIndex];
                    BarChartEntry entry = sample.Entries[seriesIndex];

                    // Draw
                    DrawVerticalBar(sampleIndex, entry, series.Color, seriesCount, seriesIndex, barWidth);
                }
            }
        }

        private void DrawVerticalStackBar(int seriesCount, double barWidth)
        {
            // Filled with nulls first so the loop below can assign by index; List indexers cannot
            // grow a list.
            var barList = new List<BarChartEntry>(_seriesData.SeriesCount);
            for (int i = 0; i < _seriesData.SeriesCount; i++)
            {
                barList.Add(null);
            }

            var comparer = new SeriesMaxYSorter();

            for (int sample = 0; sample < _seriesData.SampleCount; sample++)
            {
                BarChartGroupEntry sampleData = _seriesData.Samples[sample];

                for (int i = 0; i < _seriesData.SeriesCount; i++)
                {
                    barList[i] = sampleData.Entries[i];
                    // Tags the entry objects themselves, which belong to the series data, so each
                    // bar can still find its series colour after the sort reorders the list.
                    barList[i].SeriesNumber = i;
                }

                // SeriesMaxYSorter sets the draw order; bars added later cover earlier ones that
                // share the slot.
                barList.Sort(comparer);

                for (int i = 0; i < barList.Count; i++)
                {
                    BarChartEntry barEntry = barList[i];
                    BarChartSeriesAppearance series = _seriesData.SeriesDefinition[barEntry.SeriesNumber];

                    // Draw
                    DrawVerticalBar(sample, barEntry, series.Color, seriesCount, 0, barWidth);
                }
            }
        }

        private void DrawVerticalBar(int sampleIndex, BarChartEntry entry, Brush entryColor, int seriesCount, int seriesIndex, double barWidth)
        {
            // Sample i is drawn at slot i + 1, matching the tick that carries its label.
            int slotNum = sampleIndex + 1;

            Point start = TransformFromDataToScreenSpace(new Point(slotNum, entry.YMin));
            Point end = TransformFromDataToScreenSpace(new Point(slotNum, entry.YMax));

            // Centres the group on the slot: with 3 series the offsets are -1.5, -0.5 and 0.5 bar
            // widths, spanning 1.5 widths on each side.
            double xOffset = barWidth * (seriesIndex - ((double)seriesCount / 2));

            double x = start.X + xOffset;
            // The transform returns height above the bottom, so the bar's top is flipped into
            // canvas coordinates from the YMax point.
            double yTop = _chartHeight - end.Y;

            // An entry colour other than the BarChartEntry.EmptyColor sentinel overrides the
            // series colour for this bar only.
            Brush barColor = (entry.BarColor != BarChartEntry.EmptyColor) ? entry.BarColor : entryColor;
            // The corner radius rounds only the top two corners; the height uses the absolute
            // difference between the two transformed points.
            Border border = new Border() { Width = barWidth, Height = System.Math.Abs(end.Y - start.Y), Background = barColor,
                                           CornerRadius=new CornerRadius(2.5,2.5,0,0)};
                                           
            // Empty tooltips are skipped so bars without text show no popup.
            if (!string.IsNullOrEmpty(entry.Tooltip))
            {
                border.ToolTip = entry.Tooltip;
            }

            chartCanvas.Children.Add(border);
            Canvas.SetLeft(border, x);
            Canvas.SetTop(border, yTop);
        }

        private void DrawNotificationLine()
        {
            // NaN is the value meaning no notification line is wanted.
            if (double.IsNaN(_notificationValue)) return;
            var start = TransformFromDataToScreenSpace(new Point(0, _notificationValue));
            // Slot 0 to SampleCount + 1 spans the whole chart width. The value is not clamped:
            // with a range of 0 to 40 and a height of 360, a value of 50 maps to Y -90, above the
            // chart area.
            var end = TransformFromDataToScreenSpace(new Point(_seriesData.SampleCount + 1, _notificationValue));
            double startY = _chartHeight - start.Y;
            double endY = _chartHeight - end.Y;

            var line = new Line
            {
                Stroke = _notificationLineColor,
                StrokeThickness = 1,
                StrokeDashArray = _strokes[(int)(_notificationLinePattern)],
                X1 = start.X,
                Y1 = startY,
                X2 = end.X,
                Y2 = endY
            };

            // string.Format uses the current culture, and a pattern with an invalid placeholder
            // makes it throw a FormatException here.
            string toolTipText = string.Format(_notificationTooltipFormatPattern, _notificationValue);
            var toolTip = new ToolTip {Content = toolTipText};
            line.ToolTip = toolTip;

            chartCanvas.Children.Add(line);
        }

        #endregion

        #region Chart events

        /// <summary>
        /// Loaded comes after the first layout pass, so the parent canvas has a real size and the
        /// first full draw can succeed.
        /// </summary>
        private void MultiBarChart_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshSize();
        }

        #endregion

        /// <summary>
        /// Each size change rebuilds the whole chart, since every position derives from the parent
        /// canvas's measured size.
        /// </summary>
        private void grid1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshSize();
        }
    }
}
