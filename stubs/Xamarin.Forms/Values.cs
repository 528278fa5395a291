// Stand-in for Xamarin.Forms' value types and enums used by the pages and their XAML; with no
// renderer, the layout values are accepted and not kept.
namespace Xamarin.Forms
{
    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);

        public GridLength(double value, GridUnitType type) { }
    }

    public struct Thickness
    {
        public Thickness(double uniform) { }
        public Thickness(double horizontal, double vertical) { }
    }

    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new LayoutOptions();
        public static readonly LayoutOptions Center = new LayoutOptions();
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions();
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions();
    }

    public struct Color
    {
        public static readonly Color Orange = new Color();
    }

    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, TailTruncation }
    public enum NamedSize { Small, Medium }
    public enum SwipeDirection { Right, Left, Up, Down }
    public enum ScrollOrientation { Vertical, Horizontal }
    public enum StackOrientation { Vertical, Horizontal }
}
