// Stand-in for the Xamarin.Forms controls: they keep their values and raise their events; the host taps and types (no drawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>Properties that several controls share (one slot per name, so styles fit across types).</summary>
    internal static class TextProperties
    {
        /// <summary>
        /// Defaults to Color.Black here, where Xamarin.Forms uses Color.Default so each platform
        /// picks its own text color.
        /// </summary>
        internal static readonly BindableProperty TextColor =
            BindableProperty.Create("TextColor", typeof(Color), typeof(VisualElement), Color.Black);

        internal static readonly BindableProperty FontSize =
            BindableProperty.Create("FontSize", typeof(double), typeof(VisualElement), -1.0);
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));

        public static readonly BindableProperty TextColorProperty = TextProperties.TextColor;

        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        public static readonly BindableProperty TextDecorationsProperty =
            BindableProperty.Create(nameof(TextDecorations), typeof(TextDecorations), typeof(Label), TextDecorations.None);

        internal static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label), default(Thickness));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public TextDecorations TextDecorations
        {
            get => (TextDecorations)GetValue(TextDecorationsProperty);
            set => SetValue(TextDecorationsProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        /// <summary>
        /// Plain properties here, so styles and bindings cannot set them; in Xamarin.Forms they are
        /// bindable.
        /// </summary>
        public FontAttributes FontAttributes { get; set; }

        public TextAlignment HorizontalTextAlignment { get; set; }

        public FormattedString FormattedText { get; set; }
    }

    public class FormattedString
    {
        public IList<Span> Spans { get; } = new List<Span>();

        public override string ToString() => string.Concat(Spans);
    }

    /// <summary>A piece of formatted text; the host taps it through its gesture recognizers.</summary>
    public class Span : Element
    {
        public string Text { get; set; }

        public Color TextColor { get; set; }

        public FontAttributes FontAttributes { get; set; }

        public TextDecorations TextDecorations { get; set; }

        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();

        public override string ToString() => Text;
    }

    /// <summary>An image's origin; a string converts to a file image of that name.</summary>
    public abstract class ImageSource : Element
    {
        /// <summary>
        /// Every non-null string becomes a file image here; Xamarin.Forms turns an absolute
        /// non-file URI, such as an http address, into a URI image instead.
        /// </summary>
        public static implicit operator ImageSource(string file) => file == null ? null : new FileImageSource { File = file };
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => File;
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
    }

    /// <summary>Raises Clicked when the host taps it (SendClicked); a disabled button ignores taps.</summary>
    public class Button : View
    {
        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create("BorderWidth", typeof(double), typeof(Button), -1.0);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create("CornerRadius", typeof(int), typeof(Button), -1);

        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button), default(Thickness));

        internal static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));

        internal static readonly BindableProperty TextColorProperty = TextProperties.TextColor;

        public event EventHandler Clicked;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public ImageSource ImageSource { get; set; }

        public ButtonContentLayout ContentLayout { get; set; }

        /// <summary>
        /// Stored only: there is no Command here, so a tap raises Clicked alone, while
        /// Xamarin.Forms also runs Command with this parameter.
        /// </summary>
        public object CommandParameter { get; set; }

        /// <summary>Host: a tap on the button.</summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public sealed class ButtonContentLayout
        {
            public ButtonContentLayout(ImagePosition position, double spacing)
            {
                Position = position;
                Spacing = spacing;
            }

            /// <summary>
            /// Top is the only position and is 0 here; Xamarin.Forms also has Left, Right and
            /// Bottom, with Left as 0.
            /// </summary>
            public enum ImagePosition
            {
                Top
            }

            internal ImagePosition Position { get; }

            internal double Spacing { get; }
        }
    }

    /// <summary>Raises Pressed, Released and Clicked when the host taps it (SendClicked).</summary>
    public class ImageButton : View
    {
        public event EventHandler Clicked;

        public event EventHandler Pressed;

        public event EventHandler Released;

        public ImageSource Source { get; set; }

        /// <summary>Host: a tap on the image button.</summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            // One tap raises all three events in this order. Xamarin.Forms raises Pressed and
            // Released through separate SendPressed and SendReleased calls, and its SendClicked
            // raises only Clicked.
            Pressed?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class Keyboard
    {
        private readonly string name;

        private Keyboard(string name)
        {
            this.name = name;
        }

        public static Keyboard Text { get; } = new Keyboard("Text");

        public static Keyboard Numeric { get; } = new Keyboard("Numeric");

        public static Keyboard Chat { get; } = new Keyboard("Chat");

        public override string ToString() => name;
    }

    /// <summary>
    /// Two members only; Xamarin.Forms also has Done, Go, Search and Send, so Next has a different
    /// number there.
    /// </summary>
    public enum ReturnType
    {
        Default,
        Next
    }

    /// <summary>
    /// Carries only the new text; the Xamarin.Forms class also gives OldTextValue.
    /// </summary>
    public class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs(string newTextValue)
        {
            NewTextValue = newTextValue;
        }

        public string NewTextValue { get; }
    }

    /// <summary>A one-line text input; Text binds two-way. The host types by setting Text and sends Completed.</summary>
    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(Entry), null, BindingMode.TwoWay,
            (b, o, n) => ((Entry)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)n)));

        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler Completed;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder { get; set; }

        public bool IsPassword { get; set; }

        public Keyboard Keyboard { get; set; } = Keyboard.Text;

        public TextAlignment HorizontalTextAlignment { get; set; }

        public bool IsTextPredictionEnabled { get; set; } = true;

        public bool IsSpellCheckEnabled { get; set; } = true;

        public ReturnType ReturnType { get; set; }

        /// <summary>Host: the return key.</summary>
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A multi-line text input; Text binds two-way.</summary>
    public class Editor : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(Editor), null, BindingMode.TwoWay,
            (b, o, n) => ((Editor)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)n)));

        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder { get; set; }
    }

    /// <summary>A choice from ItemsSource; SelectedIndex and SelectedItem follow each other and bind two-way.</summary>
    public class Picker : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex),
            typeof(int), typeof(Picker), -1, BindingMode.TwoWay, (b, o, n) => ((Picker)b).IndexChanged());

        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        internal static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem),
            typeof(object), typeof(Picker), null, BindingMode.TwoWay, (b, o, n) => ((Picker)b).ItemChanged());

        private IList itemsSource;

        public event EventHandler SelectedIndexChanged;

        public IList ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                int count = value?.Count ?? 0;
                if (SelectedIndex >= count)
                    SelectedIndex = -1;
                else
                    SetValue(SelectedItemProperty, SelectedIndex < 0 ? null : value[SelectedIndex]);
            }
        }

        /// <summary>
        /// An out-of-range index is not clamped here. It falls back to -1 only when it clears a
        /// non-null SelectedItem (through ItemChanged); otherwise it stays, for example 5 on three
        /// items. Xamarin.Forms coerces SelectedIndex into the range -1 to count minus one.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        private void IndexChanged()
        {
            int i = SelectedIndex;
            SetValue(SelectedItemProperty, itemsSource != null && i >= 0 && i < itemsSource.Count ? itemsSource[i] : null);
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ItemChanged()
        {
            SelectedIndex = itemsSource == null || SelectedItem == null ? -1 : itemsSource.IndexOf(SelectedItem);
        }
    }

    /// <summary>
    /// Carries only the new date; the Xamarin.Forms class also gives OldDate.
    /// </summary>
    public class DateChangedEventArgs : EventArgs
    {
        internal DateChangedEventArgs(DateTime newDate)
        {
            NewDate = newDate;
        }

        public DateTime NewDate { get; }
    }

    /// <summary>A date input; Date binds two-way and raises DateSelected when it changes.</summary>
    public class DatePicker : View
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime),
            typeof(DatePicker), DateTime.Today, BindingMode.TwoWay,
            (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)n)));

        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        public event EventHandler<DateChangedEventArgs> DateSelected;

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            // Only this setter drops the time of day; a value from a binding or style keeps it. No
            // value is held between MinimumDate and MaximumDate here, while Xamarin.Forms'
            // DatePicker enforces both for every value.
            set => SetValue(DateProperty, value.Date);
        }

        public string Format { get; set; } = "d";

        public DateTime MinimumDate { get; set; } = new DateTime(1900, 1, 1);

        public DateTime MaximumDate { get; set; } = new DateTime(2100, 12, 31);
    }

    /// <summary>A time-of-day input; Time binds two-way and is observed through PropertyChanged.</summary>
    public class TimePicker : View
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan),
            typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay);

        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        /// <summary>
        /// Any TimeSpan is accepted here; Xamarin.Forms rejects values below zero or of 24 hours or
        /// more.
        /// </summary>
        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public string Format { get; set; } = "t";
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        internal CheckedChangedEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    /// <summary>IsChecked binds two-way and raises CheckedChanged.</summary>
    public class CheckBox : View
    {
        internal static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked),
            typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color Color { get; set; }
    }

    public class ToggledEventArgs : EventArgs
    {
        internal ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    /// <summary>IsToggled binds two-way and raises Toggled.</summary>
    public class Switch : View
    {
        internal static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled),
            typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        public Color OnColor { get; set; }
    }

    public class ActivityIndicator : View
    {
        /// <summary>
        /// Defaults to Color.Black here; Xamarin.Forms uses Color.Default.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), Color.Black);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool IsRunning { get; set; }
    }

    public class ProgressBar : View
    {
        public double Progress { get; set; }

        public Color ProgressColor { get; set; }
    }

    public class BoxView : View
    {
        public Color Color { get; set; }
    }

    /// <summary>What a WebView shows; a string converts to a URL source.</summary>
    public abstract class WebViewSource
    {
        public static implicit operator WebViewSource(string url) => url == null ? null : new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }

        public override string ToString() => Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }

        public string BaseUrl { get; set; }
    }

    public enum WebNavigationEvent
    {
        Back = 1,
        Forward = 2,
        NewPage = 3,
        Refresh = 4
    }

    public enum WebNavigationResult
    {
        Success = 1,
        Cancel = 2,
        Timeout = 3,
        Failure = 4
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }

        public WebViewSource Source { get; }

        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
            : base(navigationEvent, source, url)
        {
        }

        public WebNavigatingEventArgs(string url) : this(WebNavigationEvent.NewPage, url, url)
        {
        }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result)
            : base(navigationEvent, source, url)
        {
            Result = result;
        }

        public WebNavigatedEventArgs(string url) : this(WebNavigationEvent.NewPage, url, url, WebNavigationResult.Success)
        {
        }

        public WebNavigationResult Result { get; }
    }

    /// <summary>A browser view: it holds its source; a web renderer (stubs/Android) loads it, answers scripts
    /// (EvaluateJavaScriptRequested), reloads (ReloadRequested) and reports navigation (SendNavigating/SendNavigated).</summary>
    public class WebView : View
    {
        internal static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView));

        public event EventHandler<WebNavigatingEventArgs> Navigating;

        public event EventHandler<WebNavigatedEventArgs> Navigated;

        /// <summary>Renderer: runs when the page code calls Reload.</summary>
        public event EventHandler ReloadRequested;

        public WebViewSource Source
        {
            get => (WebViewSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>Renderer: evaluates a script and returns its result JSON-encoded (as Android's WebView does);
        /// without a renderer scripts give null.</summary>
        public Func<string, Task<string>> EvaluateJavaScriptRequested { get; set; }

        /// <summary>The renderer's result with "null" (undefined, null, an error) as null and the quotes of a JSON
        /// string trimmed.</summary>
        public async Task<string> EvaluateJavaScriptAsync(string script)
        {
            Func<string, Task<string>> eval = EvaluateJavaScriptRequested;
            if (eval == null)
                return null;
            string result = await eval(script);
            if (result == "null")
                return null;
            return result?.Trim('"');
        }

        public void Reload()
        {
            ReloadRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Renderer/host: a navigation starts; false when the page code cancelled it.</summary>
        public bool SendNavigating(WebNavigatingEventArgs args)
        {
            Navigating?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>Renderer/host: a navigation finished.</summary>
        public void SendNavigated(WebNavigatedEventArgs args)
        {
            Navigated?.Invoke(this, args);
        }
    }
}
