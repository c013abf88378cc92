using System;
using Xamarin.Forms;

using VelriRen.XF;
using VelriRen.App;

namespace ZaldaTia.Video
{
	public class VideoWebPage: TopBarPage
	{
		private VideoWebView browser;
		
		/// <summary>
		/// The URL is read once here. It is null when no meeting is stored.
		/// </summary>
		public VideoWebPage(DralavanViewModel vm)
			: base(vm)
		{
			var video = (VideoWebVM)vm;
			browser = new VideoWebView
			{
				Source = video.Url,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			AddChildView(browser);
		}

		/// <summary>
		/// Toggle the camera state. If toggled value is null then the user is not forced
		/// to a specific video state. Otherwise the video is set to requested state.
		/// </summary>
		/// <param name="on"></param>
		/// <returns>The resulting video state: true if the video is on, false if it is off.</returns>
		public async System.Threading.Tasks.Task<bool> ToggleCamera(bool? on)
		{
			// Meeting puts class="isOff" of the button if control is off.
			string s = await browser.EvaluateJavaScriptAsync(
				"document.getElementsByClassName(\"jstest-toggle-video\")[0].getElementsByClassName(\"jstest-button-icon-wrapper\")[0].className.includes(\"isOff\")");
			// Only the script result "false" (no isOff class) counts as camera on. Any other
			// result, an error included, counts as off.
			bool b = s == "false";
			if (on != null)
			{
				// Clicks only when the requested state differs. The requested state is then
				// returned without reading the page again.
				if (on != b) s = await browser.EvaluateJavaScriptAsync(
				"document.getElementsByClassName(\"jstest-toggle-video\")[0].click()");
				b = (bool)on;
			}
			return b;
		}

		protected override void OnDisappearing()
		{
			// Blanking the source unloads the meeting page whenever this page leaves the screen.
			browser.Source = "about:blank";
			base.OnDisappearing();
		}
	}
	
	public class VideoWebView: WebView { }

}
