/*
 * Builds a chart window from fixed data. It sets the chart's captions and notification value,
 * describes two series of four samples with a title and brush per series, and fills each sample's
 * entries from a table. It then passes the definition to SetData with a white brush and shows the
 * chart as a window's content.
 */
using System;
using System.Windows;
using System.Windows.Media;
using AlneVel;

namespace ChartExample
{
    /// <summary>
    /// Shows a MultiBarChartControl with two series of four samples in a window.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF needs its UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            MultiBarChartControl chart = new MultiBarChartControl();
            chart.TitleText = "Rainfall";
            chart.XAxisText = "Quarter";
            chart.YAxisText = "mm";
            chart.NotificationValue = 30;

            BarChartSeriesDefinition definition = new BarChartSeriesDefinition();
            definition.SeriesCount = 2;
            definition.SampleCount = 4;
            definition.SetTitle(0, "North");
            definition.SetColor(0, Brushes.SteelBlue);
            definition.SetTitle(1, "South");
            definition.SetColor(1, Brushes.Orange);

            // Rows are samples and columns are series, so values[2, 0] = 37 is North's bar for Q3.
            double[,] values = { { 12, 18 }, { 25, 21 }, { 37, 29 }, { 16, 33 } };
            for (int i = 0; i < definition.SampleCount; i++)
            {
                BarChartGroupEntry sample = definition.GetSample(i);
                // i + 1 gives the labels Q1 to Q4.
                sample.XLabel = "Q" + (i + 1);
                for (int j = 0; j < definition.SeriesCount; j++)
                {
                    sample.Entries[j].YMin = 0;
                    sample.Entries[j].YMax = values[i, j];
                }
            }
            // These per-entry settings come after the loop.
            definition.GetSample(2).Entries[0].Tooltip = "Wettest quarter";
            definition.GetSample(3).Entries[1].BarColor = Brushes.Red;

            chart.SetData(definition, Brushes.White);

            Window window = new Window { Title = "AlneVel example", Width = 640, Height = 480, Content = chart };
            // Run blocks until the window closes.
            new Application().Run(window);
        }
    }
}
