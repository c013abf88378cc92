/*
 * Provides the framework's default sizes and the colour and style resources that its views look up
 * by key. The static constructor fills Dims from DEFAULT_DIMS before any other member is used.
 * InitStyles then adds each colour, and an empty Style for each style key, only when the
 * ResourceDictionary does not hold that key yet. So entries the app put there earlier are kept.
 * FontSizes, Dimens and Dim are named indexes into Dims.
 */
using Xamarin.Forms;

namespace VelriRen
{
    /// <summary>
    /// The framework's dimensions and the colours and styles its views look up in the application resources.
    /// The app may replace Dims (InitDimensions) and add to the styles after InitStyles.
    /// </summary>
    public static class LibStyles
    {
        /// <summary>
        /// This is the number of Dims entries. DEFAULT_DIMS holds exactly this many values (31),
        /// which are indexes 0 to 30.
        /// </summary>
        public const int DIMS_END = 31;

        /// <summary>
        /// 0-9 font sizes (headings, text, input, buttons), 10-16 spacing and margins, 17-30 control sizes.
        /// </summary>
        public static double[] Dims = new double[DIMS_END];

        private static readonly double[] DEFAULT_DIMS = {
            30, 26, 24, 20, 18, 16, 14, 18, 18, 20,
            4, 12, 24, 40, 56, 48, 180, 44, 52, 26,
            40, 64, 200, 20, 1, 30, 10, 96, 280, 96, 8
        };

        /// <summary>
        /// The static constructor runs before the first access to LibStyles, so Dims already holds
        /// the defaults when a view first reads it.
        /// </summary>
        static LibStyles()
        {
            SetDefaultDims();
        }

        /// <summary>
        /// Copies into whatever array Dims currently refers to. An array the app assigned is
        /// overwritten in place rather than swapped back for a new one.
        /// </summary>
        public static void SetDefaultDims()
        {
            // The loop also checks Dims.Length, because Dims is a public field that can be
            // replaced by a shorter array. A longer replacement keeps its entries past index 30
            // untouched.
            for (int i = 0; i < DIMS_END && i < Dims.Length; i++)
            {
                Dims[i] = DEFAULT_DIMS[i];
            }
        }

        public static void InitStyles(ResourceDictionary res)
        {
            AddColor(res, "BackgroundColor", Color.White);
            AddColor(res, "PriTextColor", Color.FromHex("#212121"));
            AddColor(res, "SecTextColor", Color.FromHex("#616161"));
            AddColor(res, "LightTextColor", Color.White);
            AddColor(res, "DarkTextColor", Color.Black);
            AddColor(res, "LinkColor", Color.FromHex("#1565C0"));
            AddColor(res, "WidgetColor", Color.FromHex("#00796B"));
            AddColor(res, "GreenDark", Color.FromHex("#1B5E20"));
            AddColor(res, "SeparatorColor", Color.FromHex("#BDBDBD"));
            AddColor(res, "InputFocusColor", Color.FromHex("#00796B"));
            AddColor(res, "InputBorderColor", Color.FromHex("#9E9E9E"));
            AddColor(res, "LightPressedColor", Color.FromHex("#E0E0E0"));
            AddColor(res, "DarkPressedColor", Color.FromHex("#757575"));
            AddColor(res, "ColorStatusOffFront", Color.FromHex("#9E9E9E"));
            AddColor(res, "ColorStatusRedFront", Color.FromHex("#D32F2F"));
            AddColor(res, "ColorStatusYellowFront", Color.FromHex("#FBC02D"));
            AddColor(res, "ColorStatusGreenFront", Color.FromHex("#388E3C"));

            // Styles are grouped by the element type they target. The key strings must match the
            // names the views look up.
            AddStyle<Entry>(res, "InputStyle");
            AddStyle<Editor>(res, "EditorStyle");
            AddStyle<Picker>(res, "PickerStyle");
            AddStyle<DatePicker>(res, "DatePickerStyle");
            AddStyle<TimePicker>(res, "TimePickerStyle");
            foreach (string key in new[] { "ClickableTextStyle", "ListTextStyle", "ToggleTextStyle" })
            {
                AddStyle<Label>(res, key);
            }
            foreach (string key in new[] { "ButtonStyle", "AffirmativeButtonStyle", "NegativeButtonStyle", "CompactButtonStyle", "MiniButtonStyle" })
            {
                AddStyle<Button>(res, key);
            }
            foreach (string key in new[] { "ClickableAreaStyle", "ClickableFieldStyle", "RedFieldStyle", "YellowFieldStyle", "GreenFieldStyle",
                "ListItemStyle", "NavigateFieldStyle", "OpenFieldStyle", "ToggleFieldStyle", "DocumentFieldStyle", "ChatMeStyle", "ChatOtherStyle", "TaskDoneStyle" })
            {
                AddStyle<Frame>(res, key);
            }
        }

        private static void AddColor(ResourceDictionary res, string key, Color c)
        {
            // Checking the key first makes the call idempotent. A second InitStyles, or a colour
            // the app defined beforehand, leaves the existing value in place.
            if (!res.ContainsKey(key))
            {
                res.Add(key, c);
            }
        }

        private static void AddStyle<T>(ResourceDictionary res, string key)
        {
            if (!res.ContainsKey(key))
            {
                // The new Style has no setters. It only fixes the target type, and the app can add
                // setters to it after InitStyles.
                res.Add(key, new Style(typeof(T)));
            }
        }
    }

    /// <summary>Indexes of font sizes in LibStyles.Dims.</summary>
    public static class FontSizes
    {
        /// <summary>
        /// With the default Dims, MEDIUM reads 18 and SMALL reads 16.
        /// </summary>
        public const int MEDIUM = 4;
        public const int SMALL = 5;
    }

    /// <summary>Indexes of margins in LibStyles.Dims.</summary>
    public static class Dimens
    {
        /// <summary>
        /// With the default Dims, this margin reads 12.
        /// </summary>
        public const int BUTTON_TEXT_MARGIN = 11;
    }
}

namespace VelriRen.XF
{
    /// <summary>Indexes of spacings and sizes in LibStyles.Dims, as the pages cast them.</summary>
    public enum Dim
    {
        /// <summary>
        /// Each value is an index into Dims. For example, (int)Dim.MEDIUM_SPACING gives Dims[12] =
        /// 24 and XX_LARGE_SPACING gives Dims[16] = 180 by default. SMALL_TXT shares index 5 with
        /// FontSizes.SMALL.
        /// </summary>
        SMALL_TXT = 5,
        TINY_SPACING = 10,
        SMALL_SPACING = 11,
        MEDIUM_SPACING = 12,
        LARGE_SPACING = 13,
        XX_LARGE_SPACING = 16
    }
}
