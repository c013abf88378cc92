/*
 * Downloads the hub's list of deployments and merges it into the shared DeploymentList, matching
 * entries by URL, adding new ones and refreshing provider, online flag, status message and status
 * bits on each. Run fetches only when the list is not marked up to date and a RetrieveUrl is set,
 * reporting progress through the ProcessState callbacks. The RUNNABLE flag, set at the start of
 * Run and cleared by Exit, decides whether OnDone fires at the end so the next step can start.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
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
    /// Retrieve deployment list from service provider hub.
    /// </summary>
    public class GetDeployments : ProcessState
    {
		/// <summary>
		/// Selects the "status/&lt;code&gt;" entry; "en" is also the fallback when that entry is
		/// missing.
		/// </summary>
		public string LanguageCode { get; set; } = "en";

		public int Timeout { get; set; } = 12;

		public Action<ProcessState> OnDone;

		private Logger log;
		private DeploymentList deplList;
		private CancellationTokenSource cancelSource;


		public GetDeployments(int id, DeploymentList dl, Logger l) : base(id, "getDeployments")
		{
			log = l;
			deplList = dl;
		}


		public override async void Run()
		{
			// Marks this run as live; Exit clears it if the state is left while the request is
			// pending.
			this.Status |= RUNNABLE;

			// An up-to-date list skips the fetch and goes straight to OnDone.
			if (!deplList.IsUpToDate)
			{
				if (deplList.RetrieveUrl != null)
				{
					this.Status |= BUSY;
					this.Status |= WORKING;
					OnUpdate?.Invoke(this);

					log.Info("Get list of deployments from $", deplList.RetrieveUrl);

					cancelSource = new CancellationTokenSource();
					LogEvent result = await UpdateList(deplList.RetrieveUrl, cancelSource.Token);

					this.Status &= ~BUSY;
					this.Status &= ~WORKING;

					// Null means the request was cancelled, so no error or success callback fires.
					if (result != null)
					{
						if (result.IsError)
						{
							this.Status |= ERROR;
							OnError?.Invoke(this);
						}
						else
						{
							this.Status &= ~ERROR;
							OnSuccess?.Invoke(this);
						}
					}

					OnUpdate?.Invoke(this);
				}
				else
				{
					log.Error("RetrieveUrl not specified for deployment list");
					this.Status |= ERROR;
					OnError?.Invoke(this);
					OnUpdate?.Invoke(this);
				}
			}

			// If successfully updated - continue to get description
			if ((Status & RUNNABLE) != 0)
			{
				// Also reached after an error, since errors leave RUNNABLE set; only Exit keeps
				// OnDone from firing.
				this.Status &= ~RUNNABLE;
				OnDone?.Invoke(this);
			}
		}


		public override void Cancel()
		{
			if (cancelSource != null)
			{
				cancelSource.Cancel();
			}
			cancelSource = null;
		}


		/// <summary>
		/// Clearing RUNNABLE here stops a Run still awaiting the HTTP call from firing OnDone once
		/// the state has been left.
		/// </summary>
		protected override void Exit(State newState)
		{
			this.Status &= ~RUNNABLE;
			base.Exit(newState);
		}


		/// <summary>
		/// Retrieve and parse the list of deployemnts from the hub
		/// </summary>
		/// <returns>LogEvent on success or error</returns>
		/// <param name="url">URL of the hub service</param>
		/// <param name="ct">CancellationToken for the HTTP GET</param>
		protected async Task<LogEvent> UpdateList(string url, CancellationToken ct)
		{
			using HttpClient httpClient = new HttpClient();
			// Timeout is in seconds, 12 by default.
			httpClient.Timeout = TimeSpan.FromSeconds(Timeout);

			IDataHandle depls = null;
			LogEvent stat = null;
			try
			{
				using HttpResponseMessage response = await httpClient.GetAsync(url, ct);
				using (Stream s = await response.Content.ReadAsStreamAsync())
				{
					if (response.IsSuccessStatusCode)
					{
						using (StreamReader reader = new StreamReader(s))
						{
							ParseResult result = new JsonSerializer().DeSerialize(reader);

							if (result.Errors.Count > 0)
							{
								log.Error("Deployment list JSON parsing failed with # errors", null, result.Errors.Count);
								foreach (LogEvent error in result.Errors)
								{
									log.Error(error.Event);
								}
								stat = result.Errors[0];
							}
							else
							{
								BasicHandle list = new BasicHandle(result.Data);
								depls = list.GetChildHandle("deployments");
								// Counts the items under the "deployments" key.
								log.Info("Deployment list retrieved, # items", null, depls.TotalNodes);
								stat = new LogEvent("OK");
							}
						}
					}
					else
					{
						log.Error("Failed to get deployment list with code #", null, (int)response.StatusCode);
						stat = new LogEvent("deployment", "Failed to get deployment list", null, url, (int)response.StatusCode);
					}
				} 
			}
			catch (TaskCanceledException) when (ct.IsCancellationRequested)
			{
				return null;
			}
			catch (Exception ex)
			{
				log.Error("Exception retrieving deployment list", ex);
				stat = new LogEvent("deployment", "Exception retrieving deployment list", ex, url);
			}

			// Merging happens only after a successful parse; otherwise IsUpToDate stays false and
			// the next Run fetches again.
			if (!stat.IsError && depls != null)
			{
				while (depls.HasNode)
				{
					// Entries are matched by "url"; an item without one looks up "".
					Deployment d = deplList.FindDeployment(depls.GetString("url", ""));
					bool newDepl = false;
					if (d == null)
					{
						d = new Deployment();
						// Managed set by configuration (not from service) - and not in status
						d.Url = depls.GetString("url", "");
						newDepl = true;
					}

					// A name already on a known deployment is kept; a new one takes "name", or
					// "NoName" if absent.
					if (d.Name == null)
					{
						d.Name = depls.GetString("name", "NoName");
					}

					d.ServiceProvider = depls.GetString("serviceProvider", "");

					// Get status of online and general message (skip details for now)
					// Each must be set - so reset each bit (then update with active state)
					if (depls.GetBoolean("online", true)) d.Status |= 2;
					else d.Status &= ~2;

					// Example with LanguageCode "de": "status/de" is tried, then "status/en"; if
					// both are missing bit 4 is cleared and bit 8 set, otherwise the reverse.
					d.StatusMessage = depls.GetString("status/" + LanguageCode, null);
					if (d.StatusMessage == null)
					{
						d.StatusMessage = depls.GetString("status/en", null);
					}
					if (d.StatusMessage == null)
					{
						d.Status &= ~4;
						d.Status |= 8;
					}
					else
					{
						d.Status |= 4;
						d.Status &= ~8;
					}

					// Check that minumum required info is present
					bool good = true;
					// Bit 1 needs non-empty Name, Url and AuthUrl; AuthUrl is not read from this
					// list, so it must already be on the Deployment.
					if (d.Name == null || d.Name == "")
					{
						good = false;
					}
					else if (d.Url == null || d.Url == "")
					{
						good = false;
					}
					else if (d.AuthUrl == null || d.AuthUrl == "")
					{
						good = false;
					}
					if (good)
					{
						d.Status |= 1;
					}
					else
					{
						d.Status &= ~1;
					}

					if (newDepl)
					{
						// Only new entries are added; matched ones were updated in place.
						deplList.Deployments.Add(d);
					}

					depls.NextNode();
				}
				deplList.UpdateStateReg();
				// Set only after all items are merged and the registry updated.
				deplList.IsUpToDate = true;
			}

			return stat;
		}
	}
}
