// Stand-in for Plugin.Multilingual (Plugin.Multilingual, .Abstractions): one process-wide culture, starting from the
// current UI culture.
using System.Globalization;
using Plugin.Multilingual.Abstractions;

namespace Plugin.Multilingual
{
    public static class CrossMultilingual
    {
        public static IMultilingual Current { get; } = new Multilingual();

        class Multilingual : IMultilingual
        {
            public CultureInfo CurrentCultureInfo { get; set; } = CultureInfo.CurrentUICulture;
        }
    }
}

namespace Plugin.Multilingual.Abstractions
{
    public interface IMultilingual
    {
        CultureInfo CurrentCultureInfo { get; set; }
    }
}
