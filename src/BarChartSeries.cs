/*
 * Holds chart data as a fixed grid of SeriesCount series, each with a title and color, and
 * SampleCount groups, each with one BarChartEntry per series. Changing either count rebuilds the
 * grid with fresh empty entries, so both counts must be set before titles, colors and entries are
 * filled in. Index accessors answer defaults or do nothing for out-of-range indices instead of
 * throwing.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlneVel
{
    /// <summary>
    /// Appearance determines how each series is drawn.
    /// </summary>
    public class BarChartSeriesAppearance
    {
        /// <summary>
        /// Tooltip header.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Bar color for this series, unless a specific bar color is set using
        /// <see cref="BarChartEntry.BarColor"/>
        /// </summary>
        public Brush Color { get; set; }
    }

    /// <summary>
    /// Series Definition contains descriptions of each series and the 
    /// sample data for each series.
    /// </summary>
    public class BarChartSeriesDefinition
    {
        /// <summary>
        /// Both arrays stay null until a count is set; afterwards Samples has SampleCount groups,
        /// and each group's Entries has SeriesCount items.
        /// </summary>
        internal BarChartSeriesAppearance[] SeriesDefinition;
        internal BarChartGroupEntry[] Samples;

        private int _seriesCount;
        public int SeriesCount
        {
            get { return _seriesCount; }
            set
            {
                _seriesCount = value;
                // Replaces every appearance, so titles and colors set earlier are lost; a negative
                // count makes this allocation throw.
                SeriesDefinition = new BarChartSeriesAppearance[value];
                for (int i = 0; i < _seriesCount; ++i)
                    SeriesDefinition[i] = new BarChartSeriesAppearance();
                // Existing Entries were sized for the old series count, so they are rebuilt too.
                // For example, SeriesCount 3 then SampleCount 4 gives 4 groups of 3; setting
                // SeriesCount to 2 afterwards discards them all for 4 groups of 2.
                ResetSamples();
            }
        }
        private int _sampleCount;
        public int SampleCount
        {
            get { return _sampleCount; }
            set
            {
                _sampleCount = value;
                ResetSamples();
            }
        }
        private void ResetSamples()
        {
            Samples = new BarChartGroupEntry[_sampleCount];
            for (int i = 0; i < _sampleCount; ++i)
            {
                Samples[i] = new BarChartGroupEntry();
                Samples[i].Entries = new BarChartEntry[_seriesCount];

                for (int j = 0; j < _seriesCount; ++j)
                    Samples[i].Entries[j] = new BarChartEntry();
            }
        }

        public string GetTitle(int series)
        {
            // An out-of-range series gives an empty string, but an in-range series whose title was
            // never set gives null.
            string title = string.Empty;
            if (series >= 0 && series < _seriesCount)
            {
                title = this.SeriesDefinition[series].Title;
            }
            return title;
        }

        public void SetTitle(int series, string title)
        {
            if (series >= 0 && series < _seriesCount)
            {
                SeriesDefinition[series].Title = title;
            }
        }

        public Brush GetColor(int series)
        {
            // An out-of-range series gives Transparent; an in-range series with no color set gives
            // null.
            Brush color = Brushes.Transparent;
            if (series >= 0 && series < _seriesCount)
            {
                color = SeriesDefinition[series].Color;
            }
            return color;
        }

        public void SetColor(int series, Brush color)
        {
            if (series >= 0 && series < _seriesCount)
            {
                SeriesDefinition[series].Color = color;
            }
        }

        /// <summary>
        /// Returns the stored group itself, or null when out of range, so changes to its Entries
        /// alter the chart data directly.
        /// </summary>
        public BarChartGroupEntry GetSample(int sampleIndex)
        {
            BarChartGroupEntry sample = null;
            if (sampleIndex >= 0 && sampleIndex < _sampleCount)
            {
                sample = this.Samples[sampleIndex];
            }
            return sample;
        }
    }

    /// <summary>
    /// Sorts from high to low.
    /// </summary>
    public class SeriesMaxYSorter : IComparer<BarChartEntry>
    {
        /// <summary>
        /// Orders by descending YMax, so 5 sorts before 3; equal values, and any comparison
        /// involving NaN, count as equal.
        /// </summary>
        public int Compare(BarChartEntry x, BarChartEntry y)
        {
            if (x.YMax > y.YMax)
                return -1;
            if (x.YMax < y.YMax)
                return 1;
            return 0;
        }
    }
}
