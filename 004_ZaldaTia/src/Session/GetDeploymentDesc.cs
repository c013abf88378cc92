/*
 * Fetches the current deployment's description over HTTP, parses it as JSON and copies its name,
 * version and service list into the Deployment held by the DeploymentList. Run chooses between a
 * network fetch, the built-in offline deployment or nothing, and reports through the ProcessState
 * callbacks and then OnDone with a LogEvent. GetDescription builds the URL, downloads and parses
 * the body, then fills in properties, handing the "services" nodes to the overridable
 * ParseServices. Cancel trips the token of the pending request, after which Run fires neither
 * OnError, OnSuccess nor OnDone.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Essentials;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Util;
using VelriRen.Session;

namespace ZaldaTia.Session
{
	/// <summary>
	/// Retrieve and parse description of deployment from deployment hub, including services for login.
	/// </summary>
	public class GetDeploymentDesc : ProcessState
	{
		/// <summary>
		/// Path segment appended to the deployment's base URL to form the request URL.
		/// </summary>
		public static readonly string API_DEPLOYMENT = "deployment";

		/// <summary>
		/// Receives the outcome LogEvent; it is not invoked when the fetch was cancelled.
		/// </summary>
		public Action<ProcessState,LogEvent> OnDone;

		/// <summary>
		/// Required version. May be null for not version check.
		/// </summary>
		public string VersionReq	{ get; set; }

		/// <summary>
		/// Key for the URL for the authentication FHIR service (patient API).
		/// This will be obtained from the service descriptions
		/// </summary>
		public string ServiceAuthUrl { get; set; } = "authURL";

		/// <summary>
		/// HTTP timeout in seconds, applied to each request made by GetDescription.
		/// </summary>
		public int Timeout { get; set; } = 12;

		private Logger log;
		private DeploymentList deplList;
		/// <summary>
		/// Created fresh for each network Run and cleared again by Cancel.
		/// </summary>
		private CancellationTokenSource cancelSource;


		public GetDeploymentDesc(int id, DeploymentList dl, Logger l) : base(id, "deplDesc")
		{
			deplList = dl;
			log = l;
		}


		public override async void Run()
		{
			LogEvent result = null;

			// The URL "offline" marks the demo deployment, which is handled locally; a null
			// current deployment falls through to the last branch.
			if (deplList.CurrentDeployment != null && deplList.CurrentDeployment.Url != "offline")
			{
				this.Status |= BUSY;
				this.Status |= WORKING;
				OnUpdate?.Invoke(this);

				cancelSource = new CancellationTokenSource();
				result = await GetDescription(deplList.CurrentDeployment, cancelSource.Token);
				// The registry is updated after every fetch, whether it failed or not.
				deplList.UpdateStateReg();

				this.Status &= ~BUSY;
				this.Status &= ~WORKING;
				// A null result means the request was cancelled, so neither OnError nor OnSuccess
				// fires.
				if (result != null && result.IsError)
				{
					OnError?.Invoke(this);
				}
				else if (result != null)
				{
					OnSuccess?.Invoke(this);
				}
				OnUpdate?.Invoke(this);
			}
			else if (deplList.CurrentDeployment != null)
			{
				// The demo deployment: valid without a server, with one local service
				deplList.CurrentDeployment.Status |= 1;
				deplList.CurrentDeployment.ServiceList = new List<Service> { new Service { Id = Deployment.OFFLINE, Name = Deployment.OFFLINE, Url = Deployment.OFFLINE } };
				result = new LogEvent("Offline deployment");
			}
			else
			{
				result = new LogEvent("No online deployment");
			}

			// Null only after cancellation, so OnDone is skipped in that case.
			if (result != null) OnDone?.Invoke(this,result);
		}


		public override void Cancel()
		{
			if (cancelSource != null)
			{
				cancelSource.Cancel();
			}
			// Clearing the field leaves the token already handed to GetDescription cancelled.
			cancelSource = null;
		}


		/// <summary>
		/// Retrieve and parse deployment description from server. Properties for
		/// current deployment are updated.
		/// </summary>
		/// <returns>LogEvent on success or error</returns>
		/// <param name="deployment">Current deployment</param>
		/// <param name="ct">CancellationToken for the HTTP GET</param>
		protected async Task<LogEvent> GetDescription(Deployment deployment, CancellationToken ct)
		{
			string url;
			// Example: base "a/b" becomes "a/b/deployment", and base "a/b/" also becomes
			// "a/b/deployment" without a doubled slash.
			if (deployment.Url.EndsWith("/")) url = deployment.Url + API_DEPLOYMENT;
			else url = deployment.Url + "/" + API_DEPLOYMENT;

			log.Info("HTTP GET deployment description from $", url);

			using HttpClient httpClient = new HttpClient();
			// The default of 12 gives a 12 second limit; a timeout raises TaskCanceledException
			// without the token being cancelled, so it lands in the general catch and becomes an
			// error event.
			httpClient.Timeout = TimeSpan.FromSeconds(Timeout);

			IGroupNode depl = null;
			LogEvent stat = null;
			try
			{
				using HttpResponseMessage response = await httpClient.GetAsync(url, ct);
				using (Stream s = await response.Content.ReadAsStreamAsync())
				{
					// The body stream is opened before the status check; on a non-success status
					// it is only disposed.
					if (response.IsSuccessStatusCode)
					{
						using (StreamReader reader = new StreamReader(s))
						{
							// Create Serializer
							JsonSerializer json = new JsonSerializer();
							ParseResult result = json.DeSerialize(reader);
							if (result.Errors.Count > 0)
							{
								log.Error("Deployment description parsing failed with # errors", null, result.Errors.Count);
								foreach (LogEvent error in result.Errors)
								{
									log.Error(error.Event);
								}
								// Only the first parse error is returned; all of them are logged.
								stat = result.Errors[0];
							}
							else
							{
								log.Info("Deployment description parsed successfully");
								depl = result.Data;
								// DEBUG
								if (log.IsLevel(Logger.LOG_TRACE))
								{
									// Trace logging only: the parsed tree is written back to JSON
									// in memory, and the writer is flushed before Seek(0) so the
									// buffered text can be read from the start.
									MemoryStream ms = new MemoryStream();
									TextWriter writer = new StreamWriter(ms);
									json.Serialize(depl, writer);
									writer.Flush();
									ms.Flush();
									ms.Seek(0, System.IO.SeekOrigin.Begin);
									TextReader reader2 = new StreamReader(ms);
									log.Log(Logger.LOG_TRACE, reader2.ReadToEnd());
								}

								stat = new LogEvent("OK");
							}
						}
					}
					else
					{
						log.Error("HTTP GET failed with code "+response.StatusCode.ToString());
						stat = new LogEvent("deployment", "HTTP GET error code", null, url, (int)response.StatusCode);
					}
				} 
			}
			catch (TaskCanceledException) when (ct.IsCancellationRequested)
			{
				// A caller's cancellation returns null instead of an error event, which Run treats
				// as no outcome.
				return null;
			}
			catch (Exception ex)
			{
				log.Error("Exception with HTTP GET request", ex);
				stat = new LogEvent("deployment", "Exception with HTTP GET request", ex, url);
			}

			// Properties are read only when the download did not end in an error event; any
			// exception while reading them replaces stat with an error.
			if (!stat.IsError)
			{
				try
				{
					// Missing keys give null instead of throwing, through the null-conditional
					// calls.
					deployment.Name = depl.GetValueNode("deploymentName")?.GetString();
					deployment.Version = depl.GetValueNode("patientApiVersion")?.GetString();
					// Bit 1 is set before the version check, so a mismatching version keeps it and
					// adds bits 4 and 8.
					deployment.Status |= 1;

					// With VersionReq null any version passes; otherwise the strings must match
					// exactly, so "2.1" against "2.1.0" fails.
					if (VersionReq != null && VersionReq != deployment.Version)
					{
						deployment.Status |= 4;
						deployment.Status |= 8;
						deployment.StatusMessage = "Incombatible version";
					}

					IList<IDataNode> sl = new List<IDataNode>();
					// Collects every node under "services" into sl, which BasicHandle then walks
					// as a list.
					depl.GetChildNodes(sl, "services", null);
					deployment.ServiceList = ParseServices(new BasicHandle(sl));
				}
				catch (Exception ex)
				{
					log.Error("Failed to get deployment properties", ex);
					stat = new LogEvent("deployment", "Failed to get deployment properties", ex, url);
				}
			}

			return stat;
		}


		/// <summary>
		/// Parse a service list - for easier subclassing for facade.
		/// </summary>
		/// <returns>List of services</returns>
		/// <param name="data">Data handle for service list</param>
		protected virtual IList<Service> ParseServices(IDataHandle data)
		{
			// Items with id, name, frontendURL and the key named by ServiceAuthUrl become
			// Services, while "dialoggCode" defaults to null; an item missing a required key
			// throws DataNotFoundException and is dropped with a warning.
			IList<Service> sl = new List<Service>();
			while (data.HasNode)
			{
				try
				{
					Service s = new Service
					{
						Id = data.GetString("id"),
						Name = data.GetString("name"),
						Code = data.GetString("dialoggCode", null),
						Url = data.GetString("frontendURL"),
						AuthUrl = data.GetString(ServiceAuthUrl)
					};
					sl.Add(s);
				}
				catch (DataNotFoundException)
				{
					log.Warn("Invalid service object - missing data");
				}
				// NextNode runs for skipped items too; without it the loop would never advance.
				data.NextNode();
			}
			return sl;
		}

	}
}
