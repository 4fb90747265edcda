// Stand-in for the maker's WPF appearance settings: the colour scheme that the UI is drawn in.
namespace Elnerex.UI.WPF
{
    public enum ColorScheme
    {
        Default,
        Light,
        Dark
    }

    public static class Appearence
    {
        public static ColorScheme ColorScheme { get; set; }
    }
}
