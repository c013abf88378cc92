/*
 * A round menu button built in an AbsoluteLayout. SetContent rebuilds the children from a
 * MenuItem: a bordered circle, a centred icon and an optional count badge, all sized from
 * WidthRequest. Touch tracking happens elsewhere: callers invoke OnPressed and OnReleased, which
 * lighten the fill while pressed and fire OnClick on a release without movement. SetColor turns
 * the item's Status bits into the fill colour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using VelriRen.UI.Model;

namespace VelriRen.XF.Views {
	public class CircleItemView: AbsoluteLayout {

		private MenuItem itemDef;
		private Ellipse circle;

		public delegate void ClickListener(MenuItem clickedItem);

		/// <summary>
		/// Invoked with the item passed to the last SetContent call.
		/// </summary>
		public ClickListener OnClick;

		public Color BorderColor { get; set; }
		public double BorderWidth { get; set; } = 3;
		public Color BaseColor { get; set; }

		public bool IsPressed { get; private set; }

		private Image icon;
		private Ellipse tag;
		private Label count;

		public CircleItemView() {
			Padding = 0;
			Margin = 0;
		}

		/// <summary>
		/// WidthRequest, BorderColor and BorderWidth are read only here, so set them first.
		/// SetContent must also run before OnPressed or OnReleased, because SetColor uses itemDef
		/// and circle.
		/// </summary>
		public void SetContent(MenuItem mid) {

			itemDef = mid;
			Children.Clear();

			// The width also serves as the height, so the button is always laid out as a square.
			double size = this.WidthRequest;

			circle = new Ellipse {
				Aspect = Stretch.Fill,
				Stroke = new SolidColorBrush(BorderColor),
				StrokeThickness = BorderWidth,
				WidthRequest = size,
				HeightRequest = size
				// Fill = .. Dependent of status
			};
			Children.Add(circle, new Point(0, 0));

			// Remaining Z-order: icon, count, tag

			icon = new Image { Source = itemDef.Icon };
			// The icon fills the middle 60 percent: with size 100 it sits at (20, 20), 60 × 60.
			Children.Add(icon, new Rectangle(size * 0.2, size * 0.2, size * 0.6, size * 0.6));

			// A Count of -1 means no badge. A Count of 0 builds the badge but hides it, and a
			// positive Count shows it at the bottom-right corner.
			if (itemDef.Count > -1) {
				var countSize = LibStyles.Dims[4] + 8;
				tag = new Ellipse {
					Aspect = Stretch.Fill,
					StrokeThickness = 0,
					WidthRequest = countSize,
					HeightRequest = countSize,
					IsVisible = itemDef.Count > 0,
				};
				Children.Add(tag, new Point(size - countSize, size - countSize));

				count = new Label {
					FontSize = LibStyles.Dims[4],
					WidthRequest = countSize,
					HorizontalTextAlignment = TextAlignment.Center,
					Text = itemDef.Count.ToString(),
					IsVisible = itemDef.Count > 0
				};
				Children.Add(count, new Point(size - countSize, size - countSize));
			}

			SetColor();
		}

		public void OnItemUpdate(int status, int count) {

		}

		// Something moved onto this button
		public void OnPressed() {
			IsPressed = true;
			SetColor();
		}

		// Finger released
		// Fire click if finger released but not moved
		public void OnReleased(bool moved) {
			IsPressed = false;
			SetColor();


			if (!moved) {
				OnClick?.Invoke(itemDef);
			}
		}

		// Combine Status of title with IsPressed to determine color
		protected void SetColor() {
			Color c;
			// Bit 1 clear gives BaseColor. Otherwise bit 2 clear gives off, then bit 4 clear gives
			// green, then bit 8 set gives red, else yellow. Example: Status 1 is off, 3 is green,
			// 7 is yellow and 15 is red.
			if ((itemDef.Status & 1) == 0) {
				c = this.BaseColor;
			} else if ((itemDef.Status & 2) == 0) {
				c = (Color) Application.Current.Resources["ColorStatusOffFront"];
			} else if ((itemDef.Status & 4) == 0) {
				c = (Color) Application.Current.Resources["ColorStatusGreenFront"];
			} else if ((itemDef.Status & 8) != 0) {
				c = (Color) Application.Current.Resources["ColorStatusRedFront"];
			} else {
				c = (Color) Application.Current.Resources["ColorStatusYellowFront"];
			}
			if (IsPressed) {
				// While pressed, the chosen colour is lightened by 0.2 luminosity.
				c = c.AddLuminosity(0.2);
			}
			circle.Fill = new SolidColorBrush(c);
		}
	}
}
