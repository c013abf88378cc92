using System;
using Xamarin.Forms;

namespace VelriRen.XF.Views {

	/** A frame that acts as a button: the renderer reports press and release,
	 * a release that did not move raises OnClick when the frame is enabled. */
	public class ClickableFrame : Frame {

		[Flags]
		public enum Flags {
			None = 0,
			Enabled = 1,
			Selected = 2,
			IS_PRESSED = 4,
			Visible = 8,
			/// <summary>
			/// Button includes the Enabled bit (16 | 1 = 17), so a frame set to Button is also
			/// enabled.
			/// </summary>
			Button = 16 | Enabled,
			/// <summary>
			/// Aliases with the same values as Enabled and Visible; they can be used
			/// interchangeably.
			/// </summary>
			ENABLED = Enabled,
			VISIBLE = Visible
		}

		public delegate void ClickHandler(ClickableFrame sender);

		public event ClickHandler OnClick;

		public Flags StateFlags { get; set; } = Flags.Enabled;

		public Color PressedColor { get; set; }

		public float BorderWidth { get; set; } = 1;

		/** Milliseconds the frame must be held down for a click (0: any press). */
		public int ClickTime { get; set; }

		private Color releasedColor;
		private DateTime pressedAt;

		public void OnPressed() {
			StateFlags |= Flags.IS_PRESSED;
			pressedAt = DateTime.UtcNow;
			// The colour at press time is restored on release; a default PressedColor leaves the
			// colour unchanged.
			releasedColor = BackgroundColor;
			if (PressedColor != default(Color))
				BackgroundColor = PressedColor;
		}

		public void OnReleased(bool cancel) {
			StateFlags &= ~Flags.IS_PRESSED;
			if (PressedColor != default(Color))
				BackgroundColor = releasedColor;
			// A click needs no cancel, Enabled at release time, and a hold of at least ClickTime;
			// with ClickTime 300, a release after 250 ms raises nothing.
			if (!cancel && (StateFlags & Flags.Enabled) != 0 && (DateTime.UtcNow - pressedAt).TotalMilliseconds >= ClickTime)
				OnClick?.Invoke(this);
		}
	}
}
