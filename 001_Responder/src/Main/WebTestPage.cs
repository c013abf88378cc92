/*
 * Shows a test page with a number entry, a button, a result label and a web view that loads a
 * fixed remote address. Pressing the button evaluates document.title in the web view and writes
 * the returned string into the label. A second page source can be built from the HTML embedded in
 * the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using VelriRen.App;
using VelriRen.XF;
using Xamarin.Forms;

namespace Responder.Main
{

  public class WebTestModel : DralavanViewModel
  {
    /// <summary>
    /// Adds nothing beyond the base view model; it only passes the controller and id through.
    /// </summary>
    public WebTestModel(ModuleController mc, string id)
        : base(mc, id, null)
    {
    }

  }

  public class WebTestPage : DralavanPage
  {
    Entry numberEntry;
    Button callJavaScriptButton;
    Label resultLabel;

    WebView webView;

    public WebTestPage(DralavanViewModel vm) : base(vm)
    {
      var header = new Label
      {
        Text = "JavaScript Factorial",
        FontAttributes = FontAttributes.Bold,
        HorizontalOptions = LayoutOptions.Center
      };

      var inputCaptionLabel = new Label { Text = "Enter number: " };

      numberEntry = new Entry
      {
        Text = "10",
        WidthRequest = 40
      };

      var inputStackLayout = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Children = {
        inputCaptionLabel,
        numberEntry
       }
      };

      callJavaScriptButton = new Button
      {
        Text = "Call JavaScript"
      };
      callJavaScriptButton.Clicked += OnCallJavaScriptButtonClicked;

      resultLabel = new Label();

      webView = new WebView();

      Content = new StackLayout
      {
        Margin = 20,
        Children = {
        header,
        inputStackLayout,
        callJavaScriptButton,
        resultLabel,
        webView
       }
      };
      // The source is set after the layout is built, so the web view is already part of the page
      // when loading starts.
      webView.Source = "https://www.wikipedia.org/";
    }

    private HtmlWebViewSource LoadHTMLFileFromResource()
    {
      HtmlWebViewSource source = null;
      string html;

      // Retrieve the assembly in which the HTML file is located
      var assembly = typeof(WebTestPage).GetTypeInfo().Assembly;
      // GetManifestResourceStream returns null when no resource has this exact manifest name, and
      // the StreamReader constructor then throws.
      using (var reader = new StreamReader(assembly.GetManifestResourceStream("Responder.index.html")))
      {
        html = reader.ReadToEnd();
        source = new HtmlWebViewSource();
        source.Html = html;
      }
      return source;
    }

    /// <summary>
    /// async void because it is an event handler; the label is set after the await resumes with the
    /// script's result.
    /// </summary>
    async void OnCallJavaScriptButtonClicked(object sender, EventArgs e)
    {
      var returnedValue = await webView.EvaluateJavaScriptAsync("document.title");
      this.resultLabel.Text = returnedValue;
    }
  }
}
