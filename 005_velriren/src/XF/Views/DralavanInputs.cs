/*
 * Five input controls (entry, editor, picker, date picker, time picker) each add border and corner
 * settings to their Xamarin.Forms base. Some settings are bindable properties, so styles, bindings
 * and XAML reach them through GetValue/SetValue and each change raises PropertyChanged; the others
 * are plain properties that announce no change.
 */
using Xamarin.Forms;

namespace VelriRen.XF.Views {

	/** Input controls with the framework's border look; the platform renderers draw them. */
	public class DralavanEntry : Entry {
		/// <summary>
		/// The registered name must stay equal to the CLR property name, which nameof keeps in
		/// step; otherwise bindings and PropertyChanged would use a name that nothing listens for.
		/// Gray is the value until one is set.
		/// </summary>
		public static readonly BindableProperty BorderColorProperty =
			BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DralavanEntry), Color.Gray);
		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(DralavanEntry), 0);

		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		/// <summary>
		/// This is a plain property, not a bindable one: setting it raises no PropertyChanged, and
		/// it cannot be bound or styled.
		/// </summary>
		public bool ThickBorder { get; set; }
	}

	public class DralavanEditor : Editor {
		public static readonly BindableProperty BorderColorProperty =
			BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DralavanEditor), Color.Gray);
		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(DralavanEditor), 0);

		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
	}

	public class DralavanPicker : Picker {
		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(DralavanPicker), 0);

		public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		/// <summary>
		/// Image, BorderColor and FocusColor are plain properties here, unlike DralavanTimePicker,
		/// where Image is bindable; a change to any of them raises no PropertyChanged.
		/// </summary>
		public string Image { get; set; }
		public Color BorderColor { get; set; }
		public Color FocusColor { get; set; }
	}

	public class DralavanDatePicker : DatePicker {
		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(DralavanDatePicker), 0);

		public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		public string Image { get; set; }
		public Color BorderColor { get; set; }
		public Color FocusColor { get; set; }
	}

	public class DralavanTimePicker : TimePicker {
		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(DralavanTimePicker), 0);
		/// <summary>
		/// Image is bindable here and stays null until a value is set.
		/// </summary>
		public static readonly BindableProperty ImageProperty =
			BindableProperty.Create(nameof(Image), typeof(string), typeof(DralavanTimePicker), null);

		public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		public string Image { get => (string)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
		public Color BorderColor { get; set; }
		public Color FocusColor { get; set; }
	}
}
