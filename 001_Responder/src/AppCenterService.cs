/*
 * Reports the app's diagnostics to Microsoft App Center. The constructor starts the SDK with
 * Analytics and Crashes and logs a launch event. OnStart copies SDK status into the state register
 * inside one transaction. The three send hooks turn log events into App Center error reports, with
 * optional text attachments, or into analytics events.
 */
using System;
using System.Collections.Generic;

using VelriRen.App;
using VelriRen.Log;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Responder
{
	/// <summary>
	/// Stands in for a missing exception, so an event that has only text can still be reported
	/// through Crashes.TrackError.
	/// </summary>
	public class LogException : Exception
	{
		public LogException(String message) : base(message)
		{}
	}

	public class DiagnosticsException : Exception
	{
		public DiagnosticsException(String message) : base(message)
		{}
	}

	/// <summary>
	/// Service class for AppCenter.
	/// Currently only supports Crashes.
	/// </summary>
	public class AppCenterService : DiagnosticsHandler
	{
		public override string Name => "AppCenter";

		/// <summary>
		/// Start the Service
		/// </summary>
		/// <param name="appSecret">AppCenter application secret</param>
		/// <param name="ml">MemoryLog instance for local logging</param>
		public AppCenterService(String appSecret, MemoryLog ml) : base(ml)
		{
			AppCenter.Start(appSecret, typeof(Analytics), typeof(Crashes));
			_ = Analytics.SetEnabledAsync(true);
			Analytics.TrackEvent("App started", null);
		}

		/// <summary>
		/// Being async void, this returns to its caller at the first await, so the register values
		/// and the commit land later, once the awaited SDK calls complete.
		/// </summary>
		public override async void OnStart(Logger l, VelriRen.Data.IModelHandle stateHandle, VelriRen.Data.IModelHandle config)
		{
			base.OnStart(l, stateHandle, config);
			stateReg.StartTransaction();
			bool enabled = await AppCenter.IsEnabledAsync();
			stateReg.SetValue("enabled", enabled);
			stateReg.SetValue("version", AppCenter.SdkVersion);
			Guid? installId = await AppCenter.GetInstallIdAsync();
			// Only the first 8 characters of the install ID are stored, followed by an ellipsis; a
			// missing ID is stored as null.
			if (installId == null)
				stateReg.SetValue("installId", (IConvertible)null);
			else
				stateReg.SetValue("installId", installId.ToString().Substring(0, 8)+"...");
			stateReg.CommitTransaction();
		}

		protected override void DoSendError(LogEvent le, string logs)
		{
			var e = le.Exception;
			// Throwing and then catching gives the substitute exception a stack trace before it is
			// reported.
			if (e == null)
				try { throw new LogException(le.Event); } catch (Exception ex) { e = ex; }
			var dict = new Dictionary<string, String>();
			dict["module"] = le.Module;
			dict["message"] = le.Event;
			if (logs == null)
				Crashes.TrackError(e, dict);
			else
			{
				var logbin = ErrorAttachmentLog.AttachmentWithText(logs, "log.txt");
				Crashes.TrackError(e, dict, logbin);
			}
		}

		protected override void DoSendDiag(String msg, String srJson, String logs)
		{
			var srbin = ErrorAttachmentLog.AttachmentWithText(srJson, "statereg.json");
			var logbin = ErrorAttachmentLog.AttachmentWithText(logs, "log.txt");
			Crashes.TrackError(new DiagnosticsException(msg), null, srbin, logbin);
		}

		protected override void DoSendEvent(LogEvent le)
		{
			Analytics.TrackEvent(le.Event, null);
		}
	}
}
