// Stand-in for Xamarin.Forms platform specifics, Xaml and shapes: iOS safe-area setting (kept, no effect), Ellipse and brushes (no drawing).
namespace Xamarin.Forms
{
    public interface IConfigPlatform
    {
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        internal PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; }
    }

    public partial class Page
    {
        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
        {
            // Builds a new wrapper on every call, whereas Xamarin.Forms hands back one cached
            // configuration per platform type for the element.
            return new PlatformElementConfiguration<T, Page>(this);
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsPage = Xamarin.Forms.Page;

    public static class Page
    {
        /// <summary>
        /// Private here, so it can only be written through SetUseSafeArea; Xamarin.Forms makes it
        /// public.
        /// </summary>
        private static readonly BindableProperty UseSafeAreaProperty =
            BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);

        public static IPlatformElementConfiguration<iOS, FormsPage> SetUseSafeArea(
            this IPlatformElementConfiguration<iOS, FormsPage> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    /// <summary>Marks the namespace that App.xaml's generated code imports; nothing is parsed.</summary>
    internal static class XamlNamespace
    {
    }
}

namespace Xamarin.Forms.Shapes
{
    public enum Stretch
    {
        None,
        Fill
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }

    public class Ellipse : View
    {
        public Stretch Aspect { get; set; }

        public Brush Stroke { get; set; }

        public Brush Fill { get; set; }

        public double StrokeThickness { get; set; }
    }
}
