/*
 * Wraps the tbAxis text block as an axis label control. TextAlignment and Text are dependency
 * properties whose coerce callbacks copy each new value onto tbAxis and return it unchanged. The
 * font, brush and transform-origin properties hide the UserControl members and read and write
 * tbAxis directly. Because tbAxis exists only after InitializeComponent, values can reach it only
 * from that point on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlneVel
{
    /// <summary>
    /// Interaction logic for BarChartAxis.xaml
    /// </summary>
    public partial class BarChartAxis : UserControl
    {
        /// <summary>
        /// Defaults to Center; the coerce callback, not a change handler, is what pushes each value
        /// onto tbAxis.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment),
                typeof(BarChartAxis), new FrameworkPropertyMetadata(
                    TextAlignment.Center, null, CoerceTextAlignmentValue));

        /// <summary>
        /// Defaults to null and is not coerced in the constructor, so tbAxis's text is left as it
        /// is until Text is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(BarChartAxis),
                new FrameworkPropertyMetadata(null, null, CoerceTextValue));

        public BarChartAxis()
        {
            InitializeComponent();
            // WPF does not coerce a default value by itself, so without this call tbAxis would
            // never receive Center; the call must follow InitializeComponent, which creates
            // tbAxis.
            CoerceValue(TextAlignmentProperty);
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)GetValue(TextAlignmentProperty);
            }
            set
            {
                SetValue(TextAlignmentProperty, value);
            }
        }

        private static object CoerceTextAlignmentValue(DependencyObject element, object value)
        {
            TextAlignment ta = (TextAlignment)value;
            ((BarChartAxis)element).tbAxis.TextAlignment = ta;
            return ta;
        }

        /// <summary>
        /// Declared with new, so the forwarding applies only through a BarChartAxis-typed
        /// reference; Foreground set through a Control or UserControl reference, or by a style on
        /// the base property, lands on the UserControl and not on tbAxis.
        /// </summary>
        public new Brush Foreground
        {
            get
            {
                return tbAxis.Foreground;
            }
            set
            {
                tbAxis.Foreground = value;
            }
        }

        public new Brush Background
        {
            get
            {
                return tbAxis.Background;
            }
            set
            {
                tbAxis.Background = value;
            }
        }

        public new FontFamily FontFamily
        {
            get
            {
                return tbAxis.FontFamily;
            }
            set
            {
                tbAxis.FontFamily = value;
            }
        }

        public new double FontSize
        {
            get
            {
                return tbAxis.FontSize;
            }
            set
            {
                tbAxis.FontSize = value;
            }
        }

        public new FontWeight FontWeight
        {
            get
            {
                return tbAxis.FontWeight;
            }
            set
            {
                tbAxis.FontWeight = value;
            }
        }

        public new Point RenderTransformOrigin
        {
            get
            {
                return tbAxis.RenderTransformOrigin;
            }
            set
            {
                tbAxis.RenderTransformOrigin = value;
            }
        }

        /// <summary>
        /// Stored in TextProperty, whose coerce callback shows the value in tbAxis, so a binding or
        /// a style on the dependency property changes the displayed text too.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static object CoerceTextValue(DependencyObject element, object value)
        {
            string text = (string)value;
            ((BarChartAxis)element).tbAxis.Text = text;
            return text;
        }


    }
}
