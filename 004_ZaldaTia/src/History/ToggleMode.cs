namespace ZaldaTia.History {
    // The alternatives of the graph/list toggle, equal to HistoryVM's display modes
    public static class ToggleMode {
        /// <summary>
        /// These are constants, so their values are copied into callers at compile time.
        /// </summary>
        public const int GRAPHS = HistoryVM.DISPLAY_MODE_GRAPH;
        public const int LIST = HistoryVM.DISPLAY_MODE_TABLE;
    }
}
