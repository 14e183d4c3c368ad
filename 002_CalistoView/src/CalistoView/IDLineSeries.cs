/*
 * Holds the display settings and a collection of DateValue points for one plotted series, using
 * ScottPlot's Color. It is a plain data holder with no behaviour.
 */
using System.Collections.ObjectModel;
using ScottPlot;

namespace CalistoView
{
    // dublicate calss LineSeries for working with TimeSpan
    public class IDLineSeries
    {
        public string? SeriesId { get; set; }

        public string? Title { get; set; }

        public bool IsVisible { get; set; }

        public int StrokeThickness { get; set; }

        public int MarkerSize { get; set; }

        public Color Color { get; set; }

        public Color MarkerFill { get; set; }

        public Collection<DateValue> Points { get; set; }
    }
}
