// Stand-in for the Xamarin.Forms element tree: Element, VisualElement, View, styles, resources, focus and tap gestures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>A node of the element tree: children get this element as Parent and inherit its binding context.</summary>
    public abstract class Element : BindableObject
    {
        /// <summary>
        /// Parent has a private setter in this stub, so only Adopt and Release change it; in
        /// Xamarin.Forms, Parent is publicly settable.
        /// </summary>
        public Element Parent { get; private set; }

        public string AutomationId { get; set; }

        public string StyleId { get; set; }

        internal void Adopt(Element child)
        {
            if (child == null)
                return;
            child.Parent = this;
            child.InheritBindingContext(BindingContext);
        }

        internal static void Release(Element child)
        {
            if (child != null)
                child.Parent = null;
        }
    }

    public class FocusEventArgs : EventArgs
    {
        internal FocusEventArgs()
        {
        }
    }

    /// <summary>An element that can be shown. Nothing is measured: Width/Height/X/Y stay at "not laid out".</summary>
    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);

        public static readonly BindableProperty IsEnabledProperty =
            BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);

        public static readonly BindableProperty IsFocusedProperty =
            BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        public static readonly BindableProperty WidthRequestProperty =
            BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);

        public static readonly BindableProperty HeightRequestProperty =
            BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);

        /// <summary>
        /// BackgroundColorProperty is internal in this stub but public in Xamarin.Forms.
        /// VerticalOptionsProperty and MarginProperty below are internal here and public there too.
        /// </summary>
        internal static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Transparent);

        private static VisualElement focused;
        private Style style;
        private ResourceDictionary resources;

        public event EventHandler<FocusEventArgs> Focused;

        public event EventHandler<FocusEventArgs> Unfocused;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        /// <summary>
        /// Rotation is a plain auto-property in this stub, so setting it raises no PropertyChanged.
        /// In Xamarin.Forms it is backed by a bindable property.
        /// </summary>
        public double Rotation { get; set; }

        /// <summary>
        /// Width and Height always return -1 and Y always returns 0 in this stub. Xamarin.Forms
        /// reports these values only before layout and updates them once the element is laid out.
        /// </summary>
        public double Width => -1;

        public double Height => -1;

        public double Y => 0;

        /// <summary>Setting a style sets its setters' values (local values stay above them).</summary>
        public Style Style
        {
            get => style;
            set
            {
                style = value;
                ApplyStyleValues(value?.Values() ?? new KeyValuePair<BindableProperty, object>[0]);
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set => resources = value;
        }

        /// <summary>Takes the focus (the element focused before loses it); the host calls it too.</summary>
        public bool Focus()
        {
            if (focused == this)
                return true;
            focused?.Unfocus();
            focused = this;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs());
            return true;
        }

        /// <summary>Nothing is measured: nothing to invalidate.</summary>
        protected void InvalidateMeasure()
        {
        }

        public void Unfocus()
        {
            if (focused != this)
                return;
            focused = null;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs());
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty =
            BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        internal static readonly BindableProperty VerticalOptionsProperty =
            BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        internal static readonly BindableProperty MarginProperty =
            BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }

        public object Value { get; set; }
    }

    /// <summary>A list of setters for elements of a target type.</summary>
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        internal Type TargetType { get; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        internal IEnumerable<KeyValuePair<BindableProperty, object>> Values()
        {
            foreach (Setter s in Setters)
            {
                if (s.Property != null)
                    yield return new KeyValuePair<BindableProperty, object>(s.Property, s.Value);
            }
        }
    }

    /// <summary>Keyed resources (styles, colours); a missing key throws KeyNotFoundException naming it.</summary>
    public sealed class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                if (values.TryGetValue(key, out object v))
                    return v;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set => values[key] = value;
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => values.GetEnumerator();
    }

    public interface IGestureRecognizer
    {
    }

    /// <summary>Runs Command when the host taps the element it belongs to (SendTapped).</summary>
    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public ICommand Command { get; set; }

        /// <summary>Host: a tap on the element carrying this recognizer.</summary>
        public void SendTapped()
        {
            // This stub checks and executes the command with a null parameter and raises no event.
            // Xamarin.Forms passes CommandParameter to CanExecute and Execute and also raises the
            // Tapped event.
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }

    /// <summary>No visual states are defined, so going to one does nothing.</summary>
    public static class VisualStateManager
    {
        public static bool GoToState(VisualElement visualElement, string name)
        {
            return false;
        }
    }
}
