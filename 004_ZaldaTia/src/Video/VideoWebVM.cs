/*
 * Drives the embedded video meeting page and keeps device sound volume and camera state in step
 * with settings from a remote query. The page reads Url, which is built from the controller's
 * meeting address and display name. Showing the view stores the page and starts a settings query
 * with a 3000 ms refresh rate. Each result sets the Video and Call channels to the returned volume
 * and applies the requested camera state through the page. It then writes the resulting state back
 * as the query's next input. Hiding the view drops the page and cancels the query.
 */
using System;
using VelriRen;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.Util;
using ZaldaTia.Queries;

namespace ZaldaTia.Video
{
	/// <summary>
	/// Video view model.
	/// </summary>
	public class VideoWebVM: DralavanViewModel, IQueryListener<PatientDeviceSettings>, ITransactionListener
	{
		private VideoWebPage page;
		
		// Settings through API handling
		private GetPatientDeviceSettings settingsQuery;
		/// <summary>
		/// Both volumes are read when the query starts; the call volume seeds the first query input
		/// and the media volume is only logged.
		/// </summary>
		private int phoneVolume;
		private int mediaVolume;

		public string Url { get { 
			return GetVideoUrl(); } }

		/// <summary>
		/// Appends a query string to the escaped base address. With base "base" and name "A B" the
		/// result is "base?displayName=A%20B&amp;embed&amp;skipMediaPermissionPrompt"; with a null
		/// name it is "base?embed&amp;skipMediaPermissionPrompt". The name uses data escaping, so
		/// characters such as &amp; or = stay inside the parameter.
		/// </summary>
		public static string VideoUrl(string url, string name)
		{
			var stb = new System.Text.StringBuilder();

			stb.Append(Uri.EscapeUriString(url));
			if (name != null)
			{
				stb.Append("?displayName=");
				stb.Append(Uri.EscapeDataString(name));
				stb.Append("&embed");
			}
			else
			{
				stb.Append("?embed");
			}
			stb.Append("&skipMediaPermissionPrompt");
			return stb.ToString();
		}

		public VideoWebVM(ModuleController mc, string id)
			: base(mc, id, null)
		{
			ExitMode = ViewExitMode.Keep;
		}
		
		private string GetVideoUrl()
		{
			// When the controller has no meeting address this returns null, so Url is null as
			// well.
			var url = ((VideoController)Controller).GetVideoUrl();
			if (url != null)
			{
				url = VideoUrl(url, ((VideoController)Controller).GetDisplayName());
				Controller.Log.Debug("Meeting URL: $", url);
				return url;
			}
			Controller.Log.Warn("");
			return null;
		}

		public override void OnViewShown(IViewGUI view)
		{
			// Try to fetch VideoWebPage class reference
			page = (VideoWebPage)view;
			StartSettingsQuery();
		}

		public override void OnViewHidden()
		{
			page = null;
			settingsQuery?.Cancel(true);
		}

		
		/// <summary>
		/// Start GetPatientDeviceSettings query in order to resolve stuff needed in this VM
		/// instance alive time. Such as if user wants to use microphone or camera.
		/// </summary>
		private void StartSettingsQuery()
		{
			var sm = App.GetSoundManager();
			phoneVolume = sm.GetVolume(SoundChannel.Call);
			mediaVolume = sm.GetVolume(SoundChannel.Video);
			
			var input = new PatientDeviceSettings { volume = phoneVolume };
			Controller.Log.Debug("Phone/Media sound volume is $/#", phoneVolume.ToString(), mediaVolume);
			
			// The query is never cached and its data is valid for zero time, with a 3000 ms
			// refresh rate and a 5000 ms retry rate.
			settingsQuery = new GetPatientDeviceSettings
			{
				Cacheable = Transaction.CACHE_NEVER, DataValidTime = 0, RefreshRate=3000,
				RetryRate=5000, Input = input
			};
			settingsQuery.SetQueryListener(this);
			Controller.GetDataLayer().RunTransaction(settingsQuery);
		}
		
		public async void OnQueryData(string name, PatientDeviceSettings data)
		{
			if (data == null) {
				Controller.Log.Warn("Settings query returned null");
				return;
			}
			Controller.Log.Debug("Settings query returned sound volume #", null, data.volume);
			
			var sm = App.GetSoundManager();
			// Both channels follow the single API volume, and each is written only when it
			// differs, so unchanged settings cause no SetVolume calls.
			if (data.volume != sm.GetVolume(SoundChannel.Video))
			{
				Controller.Log.Info("Media volume changed from API to #", null, data.volume);
				sm.SetVolume(SoundChannel.Video, data.volume);
			}
			if (data.volume != sm.GetVolume(SoundChannel.Call))
			{
				Controller.Log.Info("Call volume changed from API to #", null, data.volume);
				sm.SetVolume(SoundChannel.Call, data.volume);
			}
			// The reported camera state defaults to on when no page is attached.
			var vid = true;
			if (page != null)
			{
                if (data.video == null)
                {
                    Controller.Log.Info("*** Video not specified");
                }
                else
                {
                    if (data.video == true)
					{
                        Controller.Log.Info("*** Video specified to ON");
                    }
                    else
                    {
                        Controller.Log.Info("*** Video specified to OFF");
                    }
                }
                // A null request leaves the camera unchanged and only reads its current state back
                // from the page.
                vid = await page.ToggleCamera(data.video);
                Controller.Log.Info("*** Video set to $", vid.ToString());
            }

            // The values actually in effect become the input for the next refresh, so the API
            // receives the call volume and camera state the device reached.
            var input = new PatientDeviceSettings {
				volume = sm.GetVolume(SoundChannel.Call),
				video = vid
			};
			settingsQuery.Input = input;
		}

		public void OnTransactionStatus(string name, int status)
		{
           
		}
	}
}
