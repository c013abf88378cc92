// Stand-in for the Xamarin.Forms layouts: they hold their children and layout settings; nothing is measured or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>Children of an element: each added child gets the owner as Parent and its binding context.</summary>
    public class ElementList<T> : IList<T> where T : Element
    {
        private readonly List<T> items = new List<T>();
        private readonly Element owner;

        internal ElementList(Element owner)
        {
            this.owner = owner;
        }

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => items[index];
            set
            {
                Element.Release(items[index]);
                items[index] = value;
                owner.Adopt(value);
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            owner.Adopt(item);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            owner.Adopt(item);
        }

        public bool Remove(T item)
        {
            if (!items.Remove(item))
                return false;
            Element.Release(item);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            Element.Release(item);
        }

        public void Clear()
        {
            foreach (T item in items)
                Element.Release(item);
            items.Clear();
        }

        public bool Contains(T item) => items.Contains(item);

        public int IndexOf(T item) => items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        private View content;

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        /// <summary>The one child of ContentView, Frame and ScrollView.</summary>
        internal View ContentView
        {
            get => content;
            set
            {
                if (content == value)
                    return;
                Release(content);
                content = value;
                Adopt(value);
                OnPropertyChanged("Content");
            }
        }

        internal override IEnumerable<BindableObject> ContextChildren()
        {
            yield return content;
        }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        private readonly ElementList<T> children;

        protected Layout()
        {
            children = CreateChildren();
        }

        public IList<T> Children => children;

        internal virtual ElementList<T> CreateChildren() => new ElementList<T>(this);

        internal override IEnumerable<BindableObject> ContextChildren() => children;
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }

        /// <summary>
        /// A plain property here, so setting or binding it raises no property change; in
        /// Xamarin.Forms Spacing is a bindable property.
        /// </summary>
        public double Spacing { get; set; } = 6;
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    /// <summary>Children with a cell each (column, row, spans kept as attached values).</summary>
    public class Grid : Layout<View>
    {
        internal static readonly BindableProperty RowProperty =
            BindableProperty.Create("Row", typeof(int), typeof(Grid), 0);

        internal static readonly BindableProperty ColumnProperty =
            BindableProperty.Create("Column", typeof(int), typeof(Grid), 0);

        internal static readonly BindableProperty ColumnSpanProperty =
            BindableProperty.Create("ColumnSpan", typeof(int), typeof(Grid), 1);

        public new GridChildren Children => (GridChildren)base.Children;

        public IList<RowDefinition> RowDefinitions { get; set; } = new List<RowDefinition>();

        public IList<ColumnDefinition> ColumnDefinitions { get; set; } = new List<ColumnDefinition>();

        /// <summary>
        /// RowSpacing and ColumnSpacing are plain properties here and raise no property change,
        /// unlike the bindable ones of Xamarin.Forms.
        /// </summary>
        public double RowSpacing { get; set; } = 6;

        public double ColumnSpacing { get; set; } = 6;

        public static void SetColumnSpan(BindableObject bindable, int value)
        {
            bindable.SetValue(ColumnSpanProperty, value);
        }

        internal override ElementList<View> CreateChildren() => new GridChildren(this);

        public sealed class GridChildren : ElementList<View>
        {
            internal GridChildren(Element owner) : base(owner)
            {
            }

            /// <summary>
            /// A negative left or top is stored as given here, while Xamarin.Forms throws
            /// ArgumentOutOfRangeException for either.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                view.SetValue(ColumnProperty, left);
                view.SetValue(RowProperty, top);
                Add(view);
            }
        }
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        PositionProportional = 3,
        All = 15
    }

    /// <summary>Children with bounds and flags kept as attached values.</summary>
    public class AbsoluteLayout : Layout<View>
    {
        internal static readonly BindableProperty LayoutBoundsProperty =
            BindableProperty.Create("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), default(Rectangle));

        internal static readonly BindableProperty LayoutFlagsProperty =
            BindableProperty.Create("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public new AbsoluteChildren Children => (AbsoluteChildren)base.Children;

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds)
        {
            bindable.SetValue(LayoutBoundsProperty, bounds);
        }

        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags)
        {
            bindable.SetValue(LayoutFlagsProperty, flags);
        }

        internal override ElementList<View> CreateChildren() => new AbsoluteChildren(this);

        public sealed class AbsoluteChildren : ElementList<View>
        {
            internal AbsoluteChildren(Element owner) : base(owner)
            {
            }

            public void Add(View view, Point position)
            {
                view.SetValue(LayoutBoundsProperty, new Rectangle(position.X, position.Y, -1, -1));
                Add(view);
            }

            /// <summary>
            /// Only the bounds are set here. The Xamarin.Forms overload also takes flags (None by
            /// default) and sets them, so flags set earlier on the view stay unchanged in this
            /// stub.
            /// </summary>
            public void Add(View view, Rectangle bounds)
            {
                view.SetValue(LayoutBoundsProperty, bounds);
                Add(view);
            }
        }
    }

    /// <summary>A position or size rule of a RelativeLayout child; kept, never evaluated (nothing is laid out).</summary>
    public sealed class Constraint
    {
        private Constraint()
        {
        }

        /// <summary>
        /// Each factory drops its size or measure argument, so a Constraint here holds nothing.
        /// Xamarin.Forms keeps it to compute the child's bounds.
        /// </summary>
        public static Constraint Constant(double size) => new Constraint();

        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint();

        public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure) => new Constraint();
    }

    public class RelativeLayout : Layout<View>
    {
        public new RelativeChildren Children => (RelativeChildren)base.Children;

        internal override ElementList<View> CreateChildren() => new RelativeChildren(this);

        public sealed class RelativeChildren : ElementList<View>
        {
            internal RelativeChildren(Element owner) : base(owner)
            {
            }

            /// <summary>
            /// All four constraints are ignored and only the child is added. Xamarin.Forms stores
            /// each given constraint on the child as an attached value.
            /// </summary>
            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null,
                Constraint widthConstraint = null, Constraint heightConstraint = null)
            {
                base.Add(view);
            }
        }
    }

    public class ContentView : Layout
    {
        public View Content
        {
            get => ContentView;
            set => ContentView = value;
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

        /// <summary>
        /// Defaults to Color.Transparent here, where Xamarin.Forms uses Color.Default.
        /// </summary>
        internal static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Transparent);

        public Frame()
        {
            Padding = new Thickness(20);
        }

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }

    public class ScrollView : Layout
    {
        public View Content
        {
            get => ContentView;
            set => ContentView = value;
        }

        /// <summary>Nothing scrolls without a screen: completes at once.</summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            return Task.CompletedTask;
        }
    }
}
