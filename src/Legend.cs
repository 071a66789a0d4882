using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlneVel
{
    /// <summary>
    /// Encapsulates all of the code for displaying and interacting 
    /// with the legend.
    /// </summary>
    public class Legend
    {
        public enum LegendVisibility
        {
            Visible,
            Hidden,
            Collapsed
        }
        /// <summary>
        /// The legend clears and refills this canvas's children on every call to PopulateLegend.
        /// </summary>
        private Canvas _legendCanvas;

        public Legend(Canvas legendCanvas)
        {
            this._legendCanvas = legendCanvas;
        }


        /// <summary>
        /// The side length of the square colour swatch, in device-independent units.
        /// </summary>
        private double _symbolSize = 8.0;

        /// <summary>
        /// This brush is read only when the legend is populated, so a change shows only after the
        /// next PopulateLegend call.
        /// </summary>
        private Brush _legendBackgroundColor = Brushes.White;
        /// <summary>
        /// Gets or sets the legend's background.
        /// </summary>
        /// <value>The legend's background.</value>
        public Brush LegendBackgroundColor
        {
            get { return _legendBackgroundColor; }
            set
            {
                _legendBackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the legend.
        /// </summary>
        public LegendVisibility Visibility
        {
            // Maps the canvas visibility one to one. Visible is the fallback.
            get
            {
                LegendVisibility vis = LegendVisibility.Visible;
                switch (_legendCanvas.Visibility)
                {
                    case System.Windows.Visibility.Collapsed:
                        vis = LegendVisibility.Collapsed;
                        break;
                    case System.Windows.Visibility.Hidden:
                        vis = LegendVisibility.Hidden;
                        break;
                    case System.Windows.Visibility.Visible:
                        vis = LegendVisibility.Visible;
                        break;
                }
                return vis;
            }
            set
            {
                Visibility vis = System.Windows.Visibility.Visible;
                switch (value)
                {
                    case LegendVisibility.Collapsed:
                        vis = System.Windows.Visibility.Collapsed;
                        break;
                    case LegendVisibility.Hidden:
                        vis = System.Windows.Visibility.Hidden;
                        break;
                    case LegendVisibility.Visible:
                        vis = System.Windows.Visibility.Visible;
                        break;
                }
                _legendCanvas.Visibility = vis;
            }
        }

        /// <summary>
        /// Populates this chart's legend bar with symbols and names of
        /// each series.
        /// </summary>
        public void PopulateLegend(BarChartSeriesAppearance[] definitions)
        {
            // clear everything that might already be in the legend area
            _legendCanvas.Children.Clear();

            // don't fill in the legend if it doesn't need it
            if (definitions == null || definitions.Length == 0 || _legendCanvas.Visibility == System.Windows.Visibility.Collapsed)
                return;

            // Precreate the title labels so that we can check the size of them and make the 
            // legend big enough to display everything.
            TextBlock[] userTitles = new TextBlock[definitions.Length];
            // The sum of all label heights. The canvas height adds 10 units of padding above and
            // 10 below.
            double legendSeriesHeight = 0;
            // the tallest label determines the spacing between the rows
            double maxSeriesHeight = 0;
            // determine the minimum height for a series
            for (int i = 0; i < definitions.Length; ++i)
            {
                BarChartSeriesAppearance def = definitions[i];
                TextBlock tbLegend = new TextBlock()
                {
                    Text = def.Title,
                    Foreground = def.Color,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                userTitles[i] = tbLegend;
                // Measuring with unlimited space gives each label's natural single-line size
                // before any width is assigned.
                tbLegend.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size size = tbLegend.DesiredSize;
                if (maxSeriesHeight < size.Height)
                    maxSeriesHeight = size.Height;
                legendSeriesHeight += size.Height;
            }
            // For example, three labels 16 high give a height of 68. Rows are actually spaced by
            // the tallest label plus 2, so labels of differing heights can push rows beyond this
            // height.
            double height = legendSeriesHeight + 20;
            _legendCanvas.Height = height;
            // ActualWidth is 0 until the canvas has been laid out. In that case the background is
            // zero wide and every label width clamps to 0.
            double width = _legendCanvas.ActualWidth;

            // put a border and background around the legend
            Rectangle r = new Rectangle()
            {
                Stroke = Brushes.Black,
                Fill = _legendBackgroundColor,
                StrokeThickness = 1,
                Width = width,
                Height = height
            };
            _legendCanvas.Children.Add(r);
            // Raises the whole legend canvas above its siblings in the parent panel, so the legend
            // draws over the bars.
            Panel.SetZIndex(_legendCanvas, 10);

            double offsetY = 10;
            // now display each bar and label
            for (int i = 0; i < definitions.Length; ++i)
            {
                BarChartSeriesAppearance def = definitions[i];
                TextBlock tbLegend = userTitles[i];
                // The width left after a 5-unit margin, the swatch and a 5-unit gap. For example,
                // a 120-wide canvas leaves 102. It is clamped at 0 because a negative width is not
                // allowed.
                double delta = width - 5 - _symbolSize - 5;
                tbLegend.Width = (delta  > 0)?delta:0;
                Polygon legendSymbol = new Polygon()
                {
                    Stroke = def.Color,
                    StrokeThickness = 0,
                    Fill = def.Color,
                };
                legendSymbol.Points.Add(new Point(5, offsetY));
                legendSymbol.Points.Add(new Point(5, offsetY + _symbolSize));
                legendSymbol.Points.Add(new Point(5 + _symbolSize, offsetY + _symbolSize));
                legendSymbol.Points.Add(new Point(5 + _symbolSize, offsetY));
                _legendCanvas.Children.Add(legendSymbol);
                Panel.SetZIndex(legendSymbol, 5);

                _legendCanvas.Children.Add(tbLegend);
                // Moving the label up by a quarter of its height lines the text up roughly with
                // the swatch.
                Canvas.SetTop(tbLegend, offsetY - tbLegend.DesiredSize.Height / 4);
                Canvas.SetLeft(tbLegend, 5 + _symbolSize + 5);
                offsetY += maxSeriesHeight + 2;
            }
        }
    }
}
