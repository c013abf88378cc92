/*
 * Orders history observations by their Time value, earliest first, for sorting.
 */
using System;
using System.Collections.Generic;

namespace ZaldaTia.History {
    public class HistoryTimeCompare : IComparer<HistoryObservation> {
        public int Compare (HistoryObservation x, HistoryObservation y) {
            return x.Time.CompareTo (y.Time);
        }
    }
}
