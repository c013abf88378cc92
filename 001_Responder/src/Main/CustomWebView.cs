/*
 * Runs JavaScript in a WebView and returns the outcome as a LogEvent tagged "Web" that carries the
 * script. When no CustomJavaScript delegate is set, it uses the built-in EvaluateJavaScriptAsync.
 * When the delegate is set, it calls the delegate and then checks every 50 ms until something
 * assigns JavaScriptResult. Only one delegate-based run can be active, tracked by tokenSource.
 * CancelJavaScriptAsync stops the waiting, and the pending call then returns a null result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using VelriRen;
using Log = VelriRen.Log;

namespace Responder.Main;

/// <summary>
/// A WebView that can evaluate Javascript through a callback.
/// </summary>
public class CustomWebView : WebView
{
    public bool DebugEnabled { get; set; } = true;

    public delegate void CustomJavaScriptDelegate(string script);

    public CustomJavaScriptDelegate CustomJavaScript;
    public Log.LogEvent JavaScriptResult { private get; set; }

    private CancellationTokenSource tokenSource;

    public async Task<Log.LogEvent> CustomJavaScriptAsync(string javaScript)
    {
        if (CustomJavaScript == null)
        {
            string result = await EvaluateJavaScriptAsync(javaScript);
            return new Log.LogEvent("Web", javaScript, result, 0);
        }
        else if (tokenSource == null)
        {
            tokenSource = new CancellationTokenSource();
            try
            {
                // Clears any earlier result so the loop waits for the answer to this script only.
                JavaScriptResult = null;
                CustomJavaScript(javaScript);
                while (JavaScriptResult == null)
                {
                    await Task.Delay(50, tokenSource.Token);
                }
                Log.LogEvent result = JavaScriptResult;
                JavaScriptResult = null;
                // The returned event always records the script that was sent, whatever the setter
                // filled in.
                result.Event = javaScript;
                tokenSource = null;
                return result;
            }
            catch (TaskCanceledException)
            {
                tokenSource = null;
                return new Log.LogEvent("Web", javaScript, null, 0);
            }
        }
        else
        {
            // A second call made while one is waiting gets an error event straight away and does
            // not disturb the first.
            return new Log.LogEvent("Web", javaScript, null, "Can't EvaluateJavaScript - already in progress", 0);
        }
    }

    public void CancelJavaScriptAsync()
    {
        if (tokenSource != null) { tokenSource.Cancel(); }
        tokenSource = null;
    }
}
