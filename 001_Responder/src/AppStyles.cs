/*
 * Sizes and registers the app's XAML styles. InitDimensions fills LibStyles.Dims from the screen
 * width in device-independent units. InitStyles first lets LibStyles add its shared styles, then
 * adds label styles and appends font-size, height, corner-radius and shadow setters to styles
 * already in the dictionary, all read from Dims. InitDimensions must therefore run before
 * InitStyles. The resources PriTextColor and LightTextColor must already exist in the current
 * Application's resources.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

using VelriRen;
using VelriRen.XF.Views;

namespace Responder
{
	/// <summary>
	/// Contains global style constants and provides initialization methods for them.
	/// This is app-specific and should be customized for the app.
	/// </summary>
	public static class AppStyles
	{
		/// <summary>
		/// Slots 37 and 38 hold the navigation logo size, and APP_DIMS_END (39) is the array
		/// length, so a new slot must get an index below it or the end constant must grow with it.
		/// </summary>
		public const int NAV_LOGO_WIDTH = 37,
			NAV_LOGO_HEIGHT = 38,
			APP_DIMS_END = 39;

		/// <summary>
		/// Fills in LibStyles.Dims with default sizes based on device screen dimensions
		/// Initialize this before LibStyles.InitStyles.
		/// This is app-specific and should be customized for the app.
		/// </summary>
		public static void InitDimensions()
		{
			// Dividing pixels by density gives device-independent units. For example, a width of
			// 1080 pixels at density 2.625 is about 411 and takes the narrow branch, while 1536
			// pixels at density 2.0 is 768 and takes the wide branch.
			DisplayInfo di = DeviceDisplay.MainDisplayInfo;
			var width = di.Width / di.Density;
			var height = di.Height / di.Density;
			// The array is allocated before SetDefaultDims runs, and the wide branch writes
			// afterwards, so its values replace the defaults; swapping these steps would lose the
			// overrides.
			LibStyles.Dims = new double[APP_DIMS_END];
			LibStyles.SetDefaultDims();
			// The comparison is strict, so a width of exactly 500 uses the narrow branch.
			if (width > 500)
			{
				LibStyles.Dims[0] = 38;
				LibStyles.Dims[1] = 32;
				LibStyles.Dims[2] = 30;
				LibStyles.Dims[3] = 24;
				LibStyles.Dims[4] = 24;
				LibStyles.Dims[5] = 22;
				LibStyles.Dims[6] = 18;
				LibStyles.Dims[7] = 22;
				LibStyles.Dims[8] = 22;
				LibStyles.Dims[9] = 24;
				LibStyles.Dims[10] = 5;
				LibStyles.Dims[11] = 16;
				LibStyles.Dims[12] = 32;
				LibStyles.Dims[13] = 56;
				LibStyles.Dims[14] = 80;
				LibStyles.Dims[15] = 64;
				// This is the only size derived from the screen: half the width, so 768 gives 384.
				LibStyles.Dims[16] = width / 2;
				LibStyles.Dims[17] = 54;
				LibStyles.Dims[18] = 64;
				LibStyles.Dims[19] = 32;
				LibStyles.Dims[20] = 52;
				LibStyles.Dims[21] = 80;
				LibStyles.Dims[22] = 240;
				// Index 24 is not set here and keeps its default; ButtonStyle, NegativeButtonStyle
				// and MiniButtonStyle read it as border width.
				LibStyles.Dims[23] = 26;
				LibStyles.Dims[25] = 36;
				LibStyles.Dims[26] = 14;
				LibStyles.Dims[27] = 120;
				LibStyles.Dims[28] = 340;
				LibStyles.Dims[29] = 120;
				LibStyles.Dims[30] = 10;

				// The logo size is set in both branches: 87 by 35 on wide screens, 67 by 27
				// otherwise.
				LibStyles.Dims[NAV_LOGO_WIDTH] = 87;
				LibStyles.Dims[NAV_LOGO_HEIGHT] = 35;
			}
			else
			{
				// On narrow screens only the logo slots are set; every other slot keeps the value
				// left by SetDefaultDims.
				LibStyles.Dims[NAV_LOGO_WIDTH] = 67;
				LibStyles.Dims[NAV_LOGO_HEIGHT] = 27;
			}
		}

		/// <summary>
		/// Initializes app-specific XAML styles in the App instance.
		/// </summary>
		public static void InitStyles(ResourceDictionary res)
		{
			// The TryGetValue lookups further down expect InputStyle, ButtonStyle and the other
			// keys to be present after this call. A missing key leaves o null, and the following
			// Setters call throws NullReferenceException.
			LibStyles.InitStyles(res);
			// ResourceDictionary.Add throws when a key already exists, so InitStyles can run only
			// once per dictionary. Each label style reads its color from
			// Application.Current.Resources, which must hold PriTextColor. Heading1 takes Dims[0],
			// which is 38 on wide screens.
			res.Add("Heading1Style", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[0] },
				new Setter(){ Property = Label.HorizontalOptionsProperty,
					Value = LayoutOptions.Center }
				}});
			res.Add("Heading2Style", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[1] },
				new Setter(){ Property = Label.HorizontalOptionsProperty,
					Value = LayoutOptions.Center }
				}});
			// Heading3Style and LargeTextStyle both use Dims[2], so they render at the same size,
			// 30 on wide screens.
			res.Add("Heading3Style", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[2] }
				}});
			res.Add("Heading4Style", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[3] }
				}});
			res.Add("LargeTextStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[2] }
				}});
			res.Add("BodyTextStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[4] }
				}});
			res.Add("SmallTextStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[5] }
				}});
			res.Add("MicroTextStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[6] }
				}});
			// LabelStyle and BodyTextStyle share Dims[4]. Likewise SmallLabelStyle matches
			// SmallTextStyle, and MicroLabelStyle and InputLabelStyle match MicroTextStyle.
			res.Add("LabelStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[4] }
				}});
			res.Add("SmallLabelStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[5] }
				}});
			res.Add("MicroLabelStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[6] }
				}});
			res.Add("InputLabelStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[6] }
				}});
			// The only setter here is the font size from Dims[1], so the color comes from wherever
			// the style is applied.
			res.Add("MenuButtonStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[1] }
				}});
			// This is the one label style that uses LightTextColor instead of PriTextColor.
			res.Add("NavigateTextStyle", new Style(typeof(Label))
			{
				Setters = { new Setter(){ Property = Label.TextColorProperty,
					Value = (Color)Application.Current.Resources["LightTextColor"] },
				new Setter(){ Property = Label.FontSizeProperty,
					Value = LibStyles.Dims[3] }
				}});
			// The indicator is square, with both sides taken from Dims[21], which is 80 by 80 on
			// wide screens.
			res.Add("ActIndStyle", new Style(typeof(ActivityIndicator))
			{
				Setters = { new Setter(){ Property = ActivityIndicator.ColorProperty,
					Value = (Color)Application.Current.Resources["PriTextColor"] },
				new Setter(){ Property = VisualElement.HeightRequestProperty,
					Value = LibStyles.Dims[21] },
				new Setter(){ Property = VisualElement.WidthRequestProperty,
					Value = LibStyles.Dims[21] }
				}});

			// The boolean result is ignored; the cast that follows relies on the key being
			// present.
			res.TryGetValue("InputStyle", out object o);
			Style s = (Style)o;
			s.Setters.Add(new Setter() { Property = Entry.FontSizeProperty,
				Value = LibStyles.Dims[7] });
			// The radius is cast to int, which truncates any fraction, so 14.0 becomes 14. The
			// input controls below share this Dims[26] radius and the Dims[7] font size.
			s.Setters.Add(new Setter() { Property = DralavanEntry.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });

			res.TryGetValue("EditorStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Editor.FontSizeProperty,
				Value = LibStyles.Dims[7] });
			s.Setters.Add(new Setter() { Property = DralavanEditor.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });

			res.TryGetValue("PickerStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Picker.FontSizeProperty,
				Value = LibStyles.Dims[7] });
			s.Setters.Add(new Setter() { Property = DralavanPicker.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });

			res.TryGetValue("DatePickerStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = DatePicker.FontSizeProperty,
				Value = LibStyles.Dims[7] });
			s.Setters.Add(new Setter() { Property = DralavanDatePicker.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });

			res.TryGetValue("TimePickerStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = TimePicker.FontSizeProperty,
				Value = LibStyles.Dims[7] });
			s.Setters.Add(new Setter() { Property = DralavanTimePicker.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			// This gives the time picker the image named "view_time", in addition to the font size
			// and radius that the other pickers also get.
			s.Setters.Add(new Setter() { Property = DralavanTimePicker.ImageProperty,
				Value = "view_time" });

			res.TryGetValue("ClickableTextStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Label.FontSizeProperty,
				Value = LibStyles.Dims[8] });
			s.Setters.Add(new Setter() { Property = Label.TextDecorationsProperty,
				Value = TextDecorations.Underline });

			// Standard buttons take their height from Dims[17], border width from Dims[24] and
			// corner radius from Dims[23]; on wide screens that means a height of 54 and a radius
			// of 26.
			res.TryGetValue("ButtonStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Button.FontSizeProperty,
				Value = LibStyles.Dims[8] });
			s.Setters.Add(new Setter() { Property = VisualElement.HeightRequestProperty,
				Value = LibStyles.Dims[17] });
			s.Setters.Add(new Setter() { Property = Button.BorderWidthProperty,
				Value = LibStyles.Dims[24] });
			s.Setters.Add(new Setter() { Property = Button.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[23] });

			// Unlike ButtonStyle and NegativeButtonStyle, this style gets no border-width setter.
			res.TryGetValue("AffirmativeButtonStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Button.FontSizeProperty,
				Value = LibStyles.Dims[8] });
			s.Setters.Add(new Setter() { Property = VisualElement.HeightRequestProperty,
				Value = LibStyles.Dims[17] });
			s.Setters.Add(new Setter() { Property = Button.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[23] });

			res.TryGetValue("NegativeButtonStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Button.FontSizeProperty,
				Value = LibStyles.Dims[8] });
			s.Setters.Add(new Setter() { Property = VisualElement.HeightRequestProperty,
				Value = LibStyles.Dims[17] });
			s.Setters.Add(new Setter() { Property = Button.BorderWidthProperty,
				Value = LibStyles.Dims[24] });
			s.Setters.Add(new Setter() { Property = Button.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[23] });

			// Compact buttons use the field radius Dims[26] rather than the button radius, and
			// they get no height setter.
			res.TryGetValue("CompactButtonStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Button.FontSizeProperty,
				Value = LibStyles.Dims[8] });
			s.Setters.Add(new Setter() { Property = Button.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });

			// Mini buttons reuse Dims[6] for both font size and corner radius (18 on wide
			// screens), take their height from Dims[25] (36 on wide screens), and have no padding.
			res.TryGetValue("MiniButtonStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Button.FontSizeProperty,
				Value = LibStyles.Dims[6] });
			s.Setters.Add(new Setter() { Property = VisualElement.HeightRequestProperty,
				Value = LibStyles.Dims[25] });
			s.Setters.Add(new Setter() { Property = Button.BorderWidthProperty,
				Value = LibStyles.Dims[24] });
			s.Setters.Add(new Setter() { Property = Button.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[6] });
			s.Setters.Add(new Setter() { Property = Button.PaddingProperty,
				Value = 0 });

			// The frame-based field styles get the Dims[26] radius, 14 on wide screens, and have
			// their shadow turned off.
			res.TryGetValue("ClickableFieldStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			s.Setters.Add(new Setter() { Property = Frame.HasShadowProperty,
				Value = false });

			res.TryGetValue("RedFieldStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			s.Setters.Add(new Setter() { Property = Frame.HasShadowProperty,
				Value = false });

			res.TryGetValue("YellowFieldStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			s.Setters.Add(new Setter() { Property = Frame.HasShadowProperty,
				Value = false });

			res.TryGetValue("GreenFieldStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			s.Setters.Add(new Setter() { Property = Frame.HasShadowProperty,
				Value = false });

			// ListItemStyle gets only the radius and no shadow setter.
			res.TryGetValue("ListItemStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });

			res.TryGetValue("NavigateFieldStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			s.Setters.Add(new Setter() { Property = Frame.HasShadowProperty,
				Value = false });

			res.TryGetValue("OpenFieldStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			s.Setters.Add(new Setter() { Property = Frame.HasShadowProperty,
				Value = false });

			// Toggle fields also get a fixed width from Dims[27] (120 on wide screens) and padding
			// from Dims[10] (5 on wide screens).
			res.TryGetValue("ToggleFieldStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Frame.CornerRadiusProperty,
				Value = (int)LibStyles.Dims[26] });
			s.Setters.Add(new Setter() { Property = Frame.HasShadowProperty,
				Value = false });
			s.Setters.Add(new Setter() { Property = VisualElement.WidthRequestProperty,
				Value = LibStyles.Dims[27] });
			s.Setters.Add(new Setter() { Property = Layout.PaddingProperty,
				Value = LibStyles.Dims[10] });

			// The setter is added through a direct cast instead of s, which gives the same result
			// as the other blocks.
			res.TryGetValue("ListTextStyle", out o);
			((Style)o).Setters.Add(new Setter() { Property = Label.FontSizeProperty,
				Value = LibStyles.Dims[4] });

			res.TryGetValue("ToggleTextStyle", out o);
			s = (Style)o;
			s.Setters.Add(new Setter() { Property = Label.FontSizeProperty,
				Value = LibStyles.Dims[4] });
			s.Setters.Add(new Setter() { Property = Label.HorizontalOptionsProperty,
				Value = LayoutOptions.Center });
		}
	}
}
