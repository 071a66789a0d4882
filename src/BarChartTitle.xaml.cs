/*
 * Wraps the tbTitle text block as a chart title control. TextAlignment and Text live in dependency
 * properties whose coerce callbacks copy each value onto tbTitle and return it unchanged. The
 * font, brush and transform-origin properties hide the UserControl members and forward straight to
 * tbTitle. tbTitle exists only after InitializeComponent, so values can reach it only from then
 * on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlneVel
{
    /// <summary>
    /// Interaction logic for BarChartTitle.xaml
    /// </summary>
    public partial class BarChartTitle : UserControl
    {
        /// <summary>
        /// Defaults to Center; tbTitle is updated from the coerce callback, which runs on every
        /// set.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment),
                typeof(BarChartTitle), new FrameworkPropertyMetadata(
                    TextAlignment.Center, null, CoerceTextAlignmentValue));

        /// <summary>
        /// Defaults to null and is not coerced at construction, so tbTitle's text is left unchanged
        /// until Text is assigned.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(BarChartTitle),
                new FrameworkPropertyMetadata(null, null, CoerceTextValue));

        public BarChartTitle()
        {
            InitializeComponent();
            // A default value is never coerced unless asked, so this call is what gives tbTitle
            // the Center alignment; it has to come after InitializeComponent has created tbTitle.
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
            ((BarChartTitle)element).tbTitle.TextAlignment = ta;
            return ta;
        }

        /// <summary>
        /// Because of new, this forwarding works only through a BarChartTitle-typed reference;
        /// setting Foreground through a base-class reference, or from a style targeting the base
        /// property, changes the UserControl rather than tbTitle.
        /// </summary>
        public new Brush Foreground
        {
            get
            {
                return tbTitle.Foreground;
            }
            set
            {
                tbTitle.Foreground = value;
            }
        }

        public new Brush Background
        {
            get
            {
                return tbTitle.Background;
            }
            set
            {
                tbTitle.Background = value;
            }
        }

        public new FontFamily FontFamily
        {
            get
            {
                return tbTitle.FontFamily;
            }
            set
            {
                tbTitle.FontFamily = value;
            }
        }

        public new double FontSize
        {
            get
            {
                return tbTitle.FontSize;
            }
            set
            {
                tbTitle.FontSize = value;
            }
        }

        public new FontWeight FontWeight
        {
            get
            {
                return tbTitle.FontWeight;
            }
            set
            {
                tbTitle.FontWeight = value;
            }
        }

        public new Point RenderTransformOrigin
        {
            get
            {
                return tbTitle.RenderTransformOrigin;
            }
            set
            {
                tbTitle.RenderTransformOrigin = value;
            }
        }

        /// <summary>
        /// Stored in TextProperty, whose coerce callback shows the value in tbTitle, so a binding or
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
            ((BarChartTitle)element).tbTitle.Text = text;
            return text;
        }
    }

}
