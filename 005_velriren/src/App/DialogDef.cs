/*
 * Describes a dialog with a title, a message and optional alternatives, and maps a chosen
 * alternative to a result value.
 */
using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.UI.Model;

namespace VelriRen.App
{
    public class DialogDef
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string[] AltLabels { get; set; }
        public int[] AltValues { get; set; }

        public DialogDef()
        {
        }
        public DialogDef(string title, string mes)
        {
            Title = title;
            Message = mes;
        }

        public DialogDef(string title, string mes, List<string> labels, List<int> values = null)
        {
            Title = title;
            Message = mes;
            AltLabels = labels.ToArray();
            // When values are omitted, AltValues stays null, so GetValue returns the chosen index
            // itself.
            if (values != null)
                AltValues = values.ToArray();
        }

        /// <summary>
        /// Falls back to the index when there is no value table or the index is out of range. For
        /// example, with AltValues {10, 20}, index 1 gives 20 and index 5 gives 5.
        /// </summary>
        public int GetValue(int index)
        {
            if (AltValues == null)
                return index;
            if (index >= 0 && index < AltValues.Length)
            {
                return AltValues[index];
            }
            return index;
        }

        /// <summary>
        /// The last label that matches wins. With no match the index stays -1, which GetValue
        /// returns unchanged as -1.
        /// </summary>
        public int GetValue(string alt)
        {
            int index = -1;
            for (int i = 0; AltLabels != null && i < AltLabels.Length; i++)
            {
                if (alt == AltLabels[i])
                    index = i;
            }
            return GetValue(index);
        }
    }
}
