/*
 * Hosts the web front end in a browser page and keeps the page's session in step with the
 * controller's token. On show, the model either loads the web URL for the first time or, if a page
 * already exists and the token is still valid, injects the token with setExternalSession. After
 * injecting, it can poll hasExternalSession() once per second until the page reports a session,
 * and then forwards a pending push subscription and a pending alarm id through further script
 * calls. Navigation requests are filtered: phone links, some external sites, app-scheme links and
 * the auth and logout endpoints are handled natively and cancelled. The tokenSource field ties
 * injection, polling and hiding together, so a new injection or hiding the view cancels the
 * running poll.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Log;
using VelriRen.Mes;
using VelriRen.XF;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZaldaTia.Alarm;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Responder.Main
{
  public class WebViewModel : DralavanViewModel
  {
    /// <summary>
    /// Poll period in milliseconds for WaitForSession.
    /// </summary>
    static readonly int CHECK_INTERVAL = 1000;

    ResponderController respContr;
    WebViewPage page;
    MessageService mesService;
    String pushJson;
    /// <summary>
    /// True once the browser has a source or has finished a navigation; OnNavigated reads its
    /// previous value to decide whether to start polling.
    /// </summary>
    bool hasPage;
    /// <summary>
    /// Cancels the current WaitForSession loop; it is replaced by each SetExternalSession and
    /// cleared on hide.
    /// </summary>
    CancellationTokenSource tokenSource;
    internal bool hasSession;

    public String Url { get { return respContr.GetWebUrl(); } }

    public WebViewModel(ModuleController mc, string id) : base(mc, id, null)
    {
      respContr = (ResponderController)mc;
      mesService = mc.App.GetMessageService();
    }

    public override void OnViewShown(IViewGUI view)
    {
      page = (WebViewPage)view;

      // First show: only load the URL and let OnNavigated inject the session when the page
      // arrives. Later show: inject the token directly and poll, but only while the token has not
      // expired. CheckToken runs in every case.
      hasPage = page.HasSource();
      if (!hasPage)
      {
        page.SetSource(respContr.GetWebUrl());
      }
      else if (!respContr.IsTokenExpired())
      {
        SetExternalSession(respContr.GetTokenJson(), true);
      }
      respContr.CheckToken();
    }

    public override void OnViewHidden()
    {
      // Cancelling makes the pending Task.Delay in WaitForSession throw TaskCanceledException,
      // which ends its loop; resetting hasSession makes the next show start from no session.
      if (tokenSource != null)
      {
        tokenSource.Cancel();
      }
      tokenSource = null;
      page = null;
      hasSession = false;
    }

    private void LogJavaScript(LogEvent le)
    {
      // Three tiers: errors are logged and posted as user messages, results with Priority 3 or
      // more are logged at debug level and posted, and all others are logged only when debug
      // logging is on.
      if (le.IsError)
      {
        Controller.Log.Error("Failed EvalJavaScript $", le.Event);
        Controller.Log.Error(le.Content);
        mesService.AddMessage(new UserMessage("Web", 5, true, null, le.Content, le.Event));
      }
      else if (le.Priority >= 3)
      {
        if (le.Content == null)
        {
          Controller.Log.Debug("$ evaled, no return", le.Event);
        }
        else
        {
          Controller.Log.Debug(le.Event + " returned $", le.Content);
        }
        mesService.AddMessage(new UserMessage("Web", 5, false, null, le.Event, le.Content));
      }
      else
      {
        if (Controller.Log.IsDebug())
        {
          if (le.Content == null)
          {
            Controller.Log.Debug("$ evaled, no return", le.Event);
          }
          else
          {
            Controller.Log.Debug(le.Event + " returned $", le.Content);
          }
        }
      }
    }

     async Task WaitForSession()
    {
      mesService.AddMessage(new UserMessage("Web", 5, true, null, "WaitForSession"));
      // The source is captured so that, at the end, tokenSource is cleared only if no newer
      // SetExternalSession has replaced it in the meantime.
      CancellationTokenSource source = tokenSource;
      try
      {
        while (!hasSession)
        {
          Controller.Log.Debug("Check hasExternalSession on webView");
          LogEvent le = await page.EvalJavaScript("hasExternalSession()");
          LogJavaScript(le);
          // Only the strings "true" or "1" count as a session. After a success, the push token and
          // alarm are handled, the delay still runs once, and the loop then ends because
          // hasSession is true.
          if (le.Content != null && (le.Content == "true" || le.Content == "1"))
          {
            if (!hasSession)
            {
              Controller.Log.Info("WebView got SESSION");
              mesService.AddMessage(new UserMessage("Web", 5, true, null, "WebView got SESSION"));
            }

            hasSession = true;
            if (pushJson != null)
            {
              await SendPushToken();
            }
            if (respContr.AlarmId != null)
            {
              await ShowAlarm(respContr.AlarmId);
              // Cleared after navigating, so each alarm id is shown only once.
              respContr.AlarmId = null;
            }
          }
          else
          {
            if (hasSession)
            {
              Controller.Log.Info("WebView LOST session");
            }
            hasSession = false;
          }
          await Task.Delay(CHECK_INTERVAL, source.Token);
        }
      }
      catch (TaskCanceledException)
      {
        // user has left
      }
      Controller.Log.Debug("Finished hasExternalSession checks");
      if (tokenSource == source)
        tokenSource = null;
    }

    /// <summary>
    /// Returns false after handling a URL natively, which cancels the browser navigation; true lets
    /// it proceed.
    /// </summary>
    public bool OnNavigating(string url)
    {
      Controller.Log.Info("OnNavigating to $", url);
      if (url.StartsWith("tel:"))
      {
        respContr.CallPhone(url.Substring(4));
        return false;
      }
      if (url.StartsWith("https://manuals.example/"))
      {
        Launcher.OpenAsync(url);
        return false;
      }
      if (url.StartsWith("https://docs.example/"))
      {
        Launcher.OpenAsync(url);
        return false;
      }
      if (url.StartsWith("com.example.care://open?url="))
      {
        // The 28 characters removed are exactly the prefix tested above, so what is opened is the
        // embedded target URL.
        Launcher.OpenAsync(url.Substring(28));
        return false;
      }
      if (url== "com.example.care://settings")
      {
        RequestView("statusView", ViewMode.PARENT);
        return false;
      }
      if (url == "com.example.care://login")
      {
        respContr.DoReauth();
        return false;
      }
      // Both URLs start from the same auth base, and only the path suffix tells them apart; a base
      // without a trailing slash gets one inserted, so a base ending in "realms/r" and one ending
      // in "realms/r/" both give "realms/r/protocol/openid-connect/auth". With no auth URL set,
      // every remaining navigation is allowed.
      String reauthUrl = respContr.GetAuthUrl();
      String logoutUrl = respContr.GetAuthUrl();
      if (reauthUrl == null)
        return true;
      if (reauthUrl.EndsWith("/"))
      {
        reauthUrl += "protocol/openid-connect/auth";
        logoutUrl += "protocol/openid-connect/logout";
      }
      else
      {
        reauthUrl += "/protocol/openid-connect/auth";
        logoutUrl += "/protocol/openid-connect/logout";
      }
      Controller.Log.Debug("AuthUrl is $", reauthUrl);
      // The logout path is tested before the auth path.
      if (url.StartsWith(logoutUrl))
      {
        respContr.DoLogout();
        return false;
      }
      if (url.StartsWith(reauthUrl))
      {
        respContr.DoReauth();
        return false;
      }
      return true;
    }

    public void OnNavigated(string url)
    {
      Controller.Log.Info("OnNavigated to $", url);
      if (page != null && IsMyUrl(url))
      {
        // The session is injected only for pages under the web base URL, and polling starts only
        // when no page had been loaded before this navigation.
        SetExternalSession(respContr.GetTokenJson(), !hasPage);
      }
      hasPage = true;
    }
    public async void SetExternalSession(string tokenJson, bool waitForSession)
    {
      if (page == null)
      {
        return;
      }
      // Any running poll is cancelled first, so the old loop stops at its next delay.
      if (tokenSource != null)
      {
        tokenSource.Cancel();
      }
      tokenSource = null;
      Controller.Log.Info("setExternalSession on webView");
      LogEvent le= await page.EvalJavaScript("setExternalSession(" + tokenJson + ")");
      le.Priority = 3;
      le.Event = "setExternalSession";
      LogJavaScript(le);
      if (waitForSession)
      {
        tokenSource = new CancellationTokenSource();
        // Started without awaiting, so this method returns while polling goes on in the
        // background.
        WaitForSession();
      }
    }

    public void SetPushJson(string json)
    {
      pushJson = json;
      // Without a session, the JSON is kept and WaitForSession sends it once the session appears.
      if (hasSession && page != null)
      {
        SendPushToken();
      }
    }

    protected async Task<LogEvent> SendPushToken()
    {
      Controller.Log.Info("setPushSubscription on webView");
      LogEvent le = await page.EvalJavaScript("setPushSubscription(" + pushJson + ")");
      // Cleared after sending, so a subscription is passed to the page only once.
      pushJson = null;
      le.Priority = 3;
      le.Event = "setPushSubscription";
      LogJavaScript(le);
      return le;
    }

    public async Task<LogEvent> ShowAlarm(string resourceId)
    {
      Controller.Log.Info("navigateTo alarm on webView");
      // EscapeDataString turns the id into a single escaped path segment, for example "a b" into
      // "a%20b"; a null id becomes an empty segment.
      LogEvent le = await page.EvalJavaScript("navigateTo('/alarm/" + Uri.EscapeDataString(resourceId ?? "") + "')");
      le.Priority = 3;
      le.Event = "navigateTo alarm";
      LogJavaScript(le);
      return le;
    }

    public void NavBack()
    {
      page?.EvalJavaScript("goBack()");
    }

    public void NavReload()
    {
      page?.Reload();
    }

    public async void DebugJS()
    {
      LogEvent le = await page.EvalJavaScript("document.title");
      le.Priority = 3;
      LogJavaScript(le);
      le = await page.EvalJavaScript("console.log(\"TESTING.....\")");
      LogJavaScript(le);
      le = await page.EvalJavaScript("logTimestamp()");
      le.Priority = 3;
      LogJavaScript(le);
    }

    private bool IsMyUrl(string url)
    {
      string baseUrl = respContr.GetWebUrl();
      // A plain prefix match against the configured web URL.
      return url.StartsWith(baseUrl);
    }

    public void Log(string msg)
    {
      Controller.Log.Info(msg);
    }
  }

  public class WebViewPage : DralavanPage
  {
    WebViewModel model;
    CustomWebView browser;

    public WebViewPage(DralavanViewModel vm) : base(vm)
    {
      StackLayout stackLayout = new StackLayout();
      stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
      stackLayout.Spacing = 0;

      // On iOS the content is kept inside the safe area.
      On<Xamarin.Forms.PlatformConfiguration.iOS>()
        .SetUseSafeArea(true);

      // The status line, with its back and reload buttons, is added only when the stored device
      // platform is "ios", compared case-insensitively.
      if (DralavanApp.GetDralavanApp().GetStateManager().GetHandle("Device").GetString("platform").Equals("ios", StringComparison.OrdinalIgnoreCase))
      {
        var statusLine = new StatusLineFrame();
        AddSubView("statusLine", statusLine);
        stackLayout.Children.Add(statusLine);
      }

      var alarmFrame = new AlarmFrame();
      AddSubView(AlarmController.ALARM_FRAME, alarmFrame);
      stackLayout.Children.Add(alarmFrame);

      browser = new CustomWebView() {
        DebugEnabled = true,
        VerticalOptions = LayoutOptions.FillAndExpand
      };

      browser.Navigating += OnNavigating;
      browser.Navigated += OnNavigated;

      stackLayout.Children.Add(browser);
      Content = stackLayout;
      SetViewModel(vm);
    }

    public void SetSource(string url)
    {
      // Only the first call sets a source, so later calls never reload the page.
      if (browser.Source == null)
      {
        browser.Source = url;
      }
    }

    public bool HasSource()
    {
      return browser.Source != null;
    }

    public override void SetViewModel(DralavanViewModel vm)
    {
      base.SetViewModel(vm);
      model = (WebViewModel)vm;
    }

    public async Task<LogEvent> EvalJavaScript(string js)
    {
      return await browser.CustomJavaScriptAsync(js);
    }

    public void Reload()
    {
      browser.Reload();
    }

    void OnNavigating(object sender, WebNavigatingEventArgs e)
    {
      // The model returns true to allow a navigation, so the result is inverted to set Cancel.
      e.Cancel = !model.OnNavigating(e.Url);
    }

    void OnNavigated(object sender, WebNavigatedEventArgs e)
    {
      model.OnNavigated(e.Url);
    }


    protected override bool OnBackButtonPressed()
    {
      if (browser == null)
      {
        return false;
      }
      // The back press runs goBack() in the page without awaiting it and is marked as handled, so
      // the page is not popped.
      EvalJavaScript("goBack()");
      return true;
    }

    protected override void OnDisappearing()
    {
      // Pending script evaluations are cancelled before the page disappears.
      browser.CancelJavaScriptAsync();
      base.OnDisappearing();
    }
  }
}
