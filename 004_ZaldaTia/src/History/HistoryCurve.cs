/*
 * Builds line-chart data from FHIR observation components for the history graphs. ChartSet takes
 * the components of one observation. For each component that carries a quantity, it creates a
 * HistoryChart and a HistoryCurve inside it, keyed by the component's label. AddValues is then
 * called once per observation to append a ChartEntry to each matching curve. Each entry takes its
 * value from the quantity, gets date and value labels only at every labelInterval-th position, and
 * is colored from the component's interpretation code using status colors read from application
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Microcharts;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.History {
    public class HistoryCurve {
        /// <summary>
        /// Appends the chart's unit in parentheses when one is set, so Name "Pulse" with unit
        /// "/min" gives "Pulse (/min)"; a null or empty unit gives just the name.
        /// </summary>
        public string Heading {
            get {
                if (chart.Unit == null || chart.Unit.Length == 0) {
                    return Name;
                }
                return Name + " (" + chart.Unit + ")";
            }
        }
        public string Name       { get; }
        public IList<Microcharts.ChartEntry> Entries { get; private set; }

        private HistoryChart chart;
        private int          labelInterval;

        public SkiaSharp.SKColor BaseColor = new SkiaSharp.SKColor (0, 0, 0);
        public SkiaSharp.SKColor Red;
        public SkiaSharp.SKColor Yellow;
        public SkiaSharp.SKColor Green;

        /// <summary>
        /// Resolves the red, yellow and green status colors from the current application's resource
        /// dictionary, so Application.Current must already hold those keys when a curve is made.
        /// </summary>
        public HistoryCurve (HistoryChart c, string name, int labelInt = 1) {
            chart = c;
            Name  = name;
            Entries = new List<ChartEntry> ();
            labelInterval = labelInt;

            Color red = (Color)Application.Current.Resources ["ColorStatusRedFront"];
            Red = SkiaSharp.SKColor.Parse (red.ToHex ());

            Color yellow = (Color)Application.Current.Resources ["ColorStatusYellowFront"];
            Yellow = SkiaSharp.SKColor.Parse (yellow.ToHex ());

            Color green = (Color)Application.Current.Resources ["ColorStatusGreenFront"];
            Green = SkiaSharp.SKColor.Parse (green.ToHex ());
        }

        public void AddEntry (FhirObsComponent foc, DateTimeOffset time) {
            // A component whose quantity has no value is plotted as 0.
            float val = 0f;
            if (foc.valueQuantity.value.HasValue) {
                val = (float)foc.valueQuantity.value.Value;
            }

            ChartEntry ce = new ChartEntry (val);

            // Uses the position the new entry will take, counting from 1: with labelInterval 3,
            // the 3rd, 6th, 9th… entries get a value label and a day.month label, and all others
            // get blank strings.
            if ((Entries.Count + 1) % labelInterval == 0) {
                ce.ValueLabel = val.ToString ();
                ce.Label = (time.ToString ("dd.MM"));
            }
            else {
                ce.ValueLabel = "";
                ce.Label = "";
            }

            // Only the first coding of the first interpretation is read; codes outside the cases
            // below, or no code at all, leave the entry in BaseColor.
            string qual = foc.interpretation?[0]?.coding?[0]?.code ?? null;
            switch (qual) {
            case "AA":
            case "red":
                ce.Color = Red;
                break;

            case "A":
            case "yellow":
                ce.Color = Yellow;
                break;

            case "N":
            case "green":
                ce.Color = Green;
                break;

            default:
                ce.Color = BaseColor;
                break;
            }

            Entries.Add (ce);
        }
    }

    public class HistoryChart {
        public string         Unit   { get; }
        public IList<HistoryCurve> Curves { get; set; }

        /// <summary>
        /// True once the chart holds as many curves as the capacity given to the constructor.
        /// </summary>
        public bool IsFull { get {  return Curves.Count == size; } }

        private int size;

        public HistoryChart (string unit, int maxCurves = 1) {
            Unit = unit;
            size = maxCurves;
            Curves = new List<HistoryCurve> (size);
        }
    }

    public class ChartSet {
        public IList<HistoryChart> Charts { get; private set; }

        private Dictionary<string, HistoryCurve> curves;

        public ChartSet (IList<FhirObsComponent> components, int labelInt = 1) {
            Charts = new List<HistoryChart> (components.Count);
            curves = new Dictionary<string, HistoryCurve> (components.Count);
            foreach (FhirObsComponent foc in components) {
                if (foc.valueQuantity == null) {
                    continue;
                }
                // Looks for a chart with the same unit that still has room. With the default
                // capacity of one used below, every chart made here is full after its first curve,
                // so each component ends up in its own chart.
                HistoryChart hc = FindChart (foc.valueQuantity.unit, true);
                if (hc == null) {
                    hc = new HistoryChart (foc.valueQuantity.unit);
                    Charts.Add (hc);
                }

                string label = Loinc.GetComponentLabel (foc);
                HistoryCurve curve = new HistoryCurve (hc, label, labelInt);
                hc.Curves.Add (curve);

                // A repeated label replaces the earlier dictionary entry, so only the last curve
                // with that label receives values later; the earlier one stays in its chart with
                // no entries.
                curves [label] = curve;
            }
        }

        /// <summary>
        /// With needRoom false, the first chart with a matching unit is returned however full it
        /// is; returns null when no chart matches the unit.
        /// </summary>
        private HistoryChart FindChart (string unit, bool needRoom) {
            foreach (HistoryChart c in Charts) {
                if (c.Unit == unit) {
                    if (!needRoom) {
                        return c;
                    }
                    if (!c.IsFull) {
                        return c;
                    }
                }
            }
            return null;
        }

        public void AddValues (IList<FhirObsComponent> components, DateTimeOffset time) {
            foreach (FhirObsComponent foc in components) {
                if (foc.valueQuantity == null) {
                    continue;
                }

                string label = Loinc.GetComponentLabel (foc);
                // Components whose label had no curve at construction are skipped, so only
                // components present in the observation used to build the set are plotted.
                curves.TryGetValue (label, out HistoryCurve curve);
                if (curve != null) {
                    curve.AddEntry (foc, time);
                }
            }
        }
    }
}
