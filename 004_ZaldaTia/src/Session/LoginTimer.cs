/*
 * Fires OnTimeout once the "HasGUI" model value has stayed true for the given number of
 * milliseconds. Start subscribes and checks the current value at once, and Stop cancels any
 * pending delay and unsubscribes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.Data;

namespace ZaldaTia.Session {
	public class LoginTimer : IDataUpdateSubscriber {
		public Action OnTimeout { get; set; }

		private CancellationTokenSource tokenSource = null;
		private readonly int timeout;
		private IModelHandle dataReg;
		private IModelHandle guiData;

		public LoginTimer(int timeoutMillis, IModelHandle viewData) {
			timeout = timeoutMillis;
			dataReg = viewData;
		}

		public void Start() {
			guiData = dataReg.GetModelHandle("HasGUI");
			guiData.AddSubscription(this);
			OnDataValueUpdate(guiData);
        }
		/// <summary>
		/// A true update starts a delay only if none is pending, and a false update cancels it.
		/// When the delay completes, the subscription is dropped before OnTimeout runs.
		/// </summary>
		public async void OnDataValueUpdate(IModelHandle data) {
			bool active = data.GetBoolean(null);
			if (active && tokenSource == null) {
				tokenSource = new CancellationTokenSource();
				try {
					await Task.Delay(timeout, tokenSource.Token);
					tokenSource = null;
					guiData.RemoveSubscription(this);
					OnTimeout?.Invoke();
				} catch (TaskCanceledException) {
					tokenSource = null;
				}
            } else if (!active && tokenSource != null) {
				tokenSource.Cancel();
            }
		}
		public void Stop() {
			if (tokenSource != null) tokenSource.Cancel();
            guiData?.RemoveSubscription(this);
			tokenSource = null;
		}
	}
}
