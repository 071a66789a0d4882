using System.Windows.Media;

namespace AlneVel
{
    /// <summary>
    /// Structure for a single bar of a series.
    /// </summary>
    public class BarChartEntry
    {
        /// <summary>
        /// A fully transparent brush that every new entry uses to mean "no override". Because it is
        /// a shared static field, reassigning it affects every entry created afterwards.
        /// </summary>
        public static Brush EmptyColor = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

        public BarChartEntry()
        {
            BarColor = EmptyColor;
        }

        /// <summary>
        /// SeriesNumber is needed so that this structure can be sorted
        /// </summary>
        internal int SeriesNumber { get; set; }
        /// <summary>
        /// Minimum y-value for this bar.
        /// </summary>
        public double YMin { get; set; }
        /// <summary>
        /// Maximum y-values for this bar.
        /// </summary>
        public double YMax { get; set; }
        /// <summary>
        /// Tooltip information for this bar.
        /// </summary>
        public string Tooltip { get; set; }
        /// <summary>
        /// Color override. If set to Brushes.Transparent then the
        /// series color will be used. <see cref="BarChartSeriesDefinition"/>
        /// </summary>
        public Brush BarColor { get; set; }

        /// <summary>
        /// For example, YMax 12.5 in series 2 gives "12.5 from 2". The number is formatted with the
        /// current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} from {1}", YMax, SeriesNumber);
        }
    }

    /// <summary>
    /// Each bar group corresponds to a single X value that contains
    /// one or more series of bars.
    /// </summary>
    public class BarChartGroupEntry
    {
        /// <summary>
        /// Label on the X-axis at the start of this bar group.
        /// </summary>
        public string XLabel { get; set; }
        /// <summary>
        /// When created by BarChartSeriesDefinition, this holds exactly one entry per series.
        /// </summary>
        public BarChartEntry[] Entries;
    }
}
