// Stand-in for Xamarin.Forms BindableObject, BindableProperty and path bindings: values, change callbacks, binding context.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>
    /// Only two modes here, and OneWay is 0; Xamarin.Forms also has Default, OneWayToSource and
    /// OneTime, with Default as 0.
    /// </summary>
    public enum BindingMode
    {
        OneWay,
        TwoWay
    }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    /// <summary>A named, typed value slot of a BindableObject. Slots are keyed by name, so Label.TextColorProperty
    /// and Button.TextColorProperty share one slot and a Style written for one type fits the others.</summary>
    public sealed class BindableProperty
    {
        private static readonly ConcurrentDictionary<(Type, string), BindableProperty> declared =
            new ConcurrentDictionary<(Type, string), BindableProperty>();

        private BindableProperty(string name, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode, BindingPropertyChangedDelegate propertyChanged)
        {
            PropertyName = name;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode;
            PropertyChanged = propertyChanged;
        }

        public string PropertyName { get; }

        internal Type ReturnType { get; }

        internal Type DeclaringType { get; }

        internal object DefaultValue { get; }

        internal BindingMode DefaultBindingMode { get; }

        internal BindingPropertyChangedDelegate PropertyChanged { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType,
            object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            var bp = new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);
            declared.TryAdd((declaringType, propertyName), bp);
            return bp;
        }

        /// <summary>The property of this name declared nearest to the object's own type (its default and callback apply).</summary>
        internal BindableProperty For(Type type)
        {
            // Unlike Xamarin.Forms, where each BindableProperty object is its own slot, this walks
            // from the object's type up through its base types and takes the first type that
            // registered a property of the same name. It runs that type's static constructor first
            // so that the type's static property fields are registered.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == DeclaringType)
                    return this;
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                if (declared.TryGetValue((t, PropertyName), out BindableProperty bp))
                    return bp;
            }
            return this;
        }

        /// <summary>Converts a value given by a binding, a setter or a template to this property's type.</summary>
        internal object Coerce(object value)
        {
            if (value == null)
                return ReturnType.IsValueType ? DefaultValue : null;
            if (ReturnType.IsInstanceOfType(value))
                return value;
            if (ReturnType == typeof(string))
                return value.ToString();
            if (ReturnType == typeof(ImageSource) && value is string s)
                return (ImageSource)s;
            Type target = Nullable.GetUnderlyingType(ReturnType) ?? ReturnType;
            if (target.IsEnum)
                return value is string es ? Enum.Parse(target, es) : Enum.ToObject(target, value);
            if (target == typeof(Thickness) && value is IConvertible)
                return new Thickness(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            // A failed conversion yields the property's default here, as null does for a value
            // type above; Xamarin.Forms logs a warning and leaves the property unchanged.
            try
            {
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }
    }

    /// <summary>Value store with change notification, binding context and one-way/two-way path bindings.</summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> localValues = new Dictionary<string, object>();
        private readonly Dictionary<string, object> styleValues = new Dictionary<string, object>();
        private readonly Dictionary<string, BindableProperty> styleProperties = new Dictionary<string, BindableProperty>();
        private readonly Dictionary<string, PathBinding> bindings = new Dictionary<string, PathBinding>();
        private object bindingContext;
        private bool bindingContextSet;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Set here, or inherited from the parent element while not set here.</summary>
        public object BindingContext
        {
            get => bindingContext;
            set
            {
                bindingContextSet = true;
                ChangeBindingContext(value);
            }
        }

        public object GetValue(BindableProperty property)
        {
            BindableProperty bp = property.For(GetType());
            if (localValues.TryGetValue(bp.PropertyName, out object v))
                return v;
            if (styleValues.TryGetValue(bp.PropertyName, out v))
                return v;
            return bp.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            BindableProperty bp = property.For(GetType());
            object old = GetValue(bp);
            value = bp.Coerce(value);
            // Any binding on this property stays attached, so a later source change overwrites
            // this value; Xamarin.Forms' SetValue removes a one-way binding instead.
            localValues[bp.PropertyName] = value;
            Changed(bp, old, value);
        }

        /// <summary>Binds the property to the path (dotted property names) of the binding context.</summary>
        public void SetBinding(BindableProperty targetProperty, string path)
        {
            BindableProperty bp = targetProperty.For(GetType());
            if (bindings.TryGetValue(bp.PropertyName, out PathBinding old))
                old.Detach();
            var binding = new PathBinding(this, bp, path);
            bindings[bp.PropertyName] = binding;
            binding.Attach(bindingContext);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Passes the new context on to the children that inherit it.</summary>
        protected virtual void OnBindingContextChanged()
        {
            foreach (BindableObject child in ContextChildren())
                child?.InheritBindingContext(bindingContext);
        }

        /// <summary>Called by a parent for its children: takes the context unless one was set on this object.</summary>
        internal void InheritBindingContext(object context)
        {
            if (!bindingContextSet)
                ChangeBindingContext(context);
        }

        /// <summary>Children that inherit this object's binding context.</summary>
        internal virtual IEnumerable<BindableObject> ContextChildren()
        {
            yield break;
        }

        /// <summary>Sets the values of a Style (below local values); properties of a former style fall back.</summary>
        internal void ApplyStyleValues(IEnumerable<KeyValuePair<BindableProperty, object>> values)
        {
            var next = new Dictionary<string, object>();
            foreach (KeyValuePair<BindableProperty, object> kv in values)
            {
                BindableProperty bp = kv.Key.For(GetType());
                styleProperties[bp.PropertyName] = bp;
                next[bp.PropertyName] = bp.Coerce(kv.Value);
            }
            var olds = new List<(BindableProperty, object)>();
            var names = new HashSet<string>(styleValues.Keys);
            names.UnionWith(next.Keys);
            foreach (string name in names)
                olds.Add((styleProperties[name], GetValue(styleProperties[name])));
            styleValues.Clear();
            foreach (KeyValuePair<string, object> kv in next)
                styleValues[kv.Key] = kv.Value;
            foreach ((BindableProperty bp, object old) in olds)
                Changed(bp, old, GetValue(bp));
        }

        private void Changed(BindableProperty bp, object old, object value)
        {
            if (Equals(old, value))
                return;
            bp.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(bp.PropertyName);
            if (bindings.TryGetValue(bp.PropertyName, out PathBinding binding))
                binding.PushBack(value);
        }

        private void ChangeBindingContext(object context)
        {
            if (ReferenceEquals(context, bindingContext))
                return;
            bindingContext = context;
            foreach (PathBinding binding in new List<PathBinding>(bindings.Values))
                binding.Attach(context);
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        /// <summary>A binding of one target property to a property path of the binding context.</summary>
        private sealed class PathBinding
        {
            private readonly BindableObject target;
            private readonly BindableProperty property;
            private readonly string[] path;
            private readonly List<INotifyPropertyChanged> observed = new List<INotifyPropertyChanged>();
            private object context;
            private bool updating;

            internal PathBinding(BindableObject target, BindableProperty property, string path)
            {
                this.target = target;
                this.property = property;
                // Only plain property names separated by dots are read. An indexer step such as
                // Items[0], which Xamarin.Forms bindings accept, finds no property here, and the
                // target gets null.
                this.path = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
            }

            private bool TwoWay => property.DefaultBindingMode == BindingMode.TwoWay;

            internal void Attach(object newContext)
            {
                Detach();
                context = newContext;
                Update();
            }

            internal void Detach()
            {
                foreach (INotifyPropertyChanged npc in observed)
                    npc.PropertyChanged -= SourceChanged;
                observed.Clear();
                context = null;
            }

            private void SourceChanged(object sender, PropertyChangedEventArgs e)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || Array.IndexOf(path, e.PropertyName) >= 0)
                {
                    object keep = context;
                    Detach();
                    context = keep;
                    Update();
                }
            }

            /// <summary>Reads the path (observing each object on it) and sets the target property.</summary>
            private void Update()
            {
                if (context == null)
                    return;
                object value = context;
                bool found = true;
                for (int i = 0; i < path.Length && found; i++)
                {
                    if (value is INotifyPropertyChanged npc)
                    {
                        npc.PropertyChanged += SourceChanged;
                        observed.Add(npc);
                    }
                    PropertyInfo pi = value.GetType().GetProperty(path[i]);
                    found = pi != null && pi.CanRead;
                    value = found ? pi.GetValue(value) : null;
                    found &= value != null || i == path.Length - 1;
                }
                updating = true;
                try
                {
                    target.SetBindingValue(property, found ? value : null);
                }
                finally
                {
                    updating = false;
                }
            }

            /// <summary>Two-way: writes a changed target value back to the last property of the path.</summary>
            internal void PushBack(object value)
            {
                if (updating || !TwoWay || context == null || path.Length == 0)
                    return;
                object owner = context;
                for (int i = 0; i < path.Length - 1 && owner != null; i++)
                    owner = owner.GetType().GetProperty(path[i])?.GetValue(owner);
                PropertyInfo pi = owner?.GetType().GetProperty(path[path.Length - 1]);
                if (pi == null || !pi.CanWrite)
                    return;
                Type t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                object converted = value;
                if (value != null && !t.IsInstanceOfType(value))
                {
                    try
                    {
                        converted = t == typeof(string) ? value.ToString()
                            : Convert.ChangeType(value, t, CultureInfo.CurrentCulture);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                updating = true;
                try
                {
                    pi.SetValue(owner, converted);
                }
                finally
                {
                    updating = false;
                }
            }
        }

        /// <summary>A value from a binding: stored like a local value without removing the binding.</summary>
        private void SetBindingValue(BindableProperty bp, object value)
        {
            object old = GetValue(bp);
            value = bp.Coerce(value);
            localValues[bp.PropertyName] = value;
            if (Equals(old, value))
                return;
            bp.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(bp.PropertyName);
        }
    }
}
