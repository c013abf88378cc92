// Stand-in for Microcharts and Microcharts.Forms: chart objects keep their entries and settings (no drawing).
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        internal float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; }
    }

    public enum Orientation
    {
        Vertical
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }

        public float LabelTextSize { get; set; }
    }

    public class LineChart : Chart
    {
        public Orientation ValueLabelOrientation { get; set; }
    }
}

namespace Microcharts.Forms
{
    /// <summary>A view showing a chart; here it only holds it.</summary>
    public class ChartView : Xamarin.Forms.View
    {
        public Chart Chart { get; set; }
    }
}
