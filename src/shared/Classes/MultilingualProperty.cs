using Plugin.Multilingual;

namespace Velrevel.shared.Classes
{
    /// <summary>
    /// Holds a text in neutral, Russian and Ukrainian forms and converts implicitly to the one to
    /// display.
    /// </summary>
    public class MultilingualProperty
    {
        public string Value { get; set; }
        public string ValueRU { get; set; }
        public string ValueUK { get; set; }

        public static implicit operator string(MultilingualProperty p)
        {
            if (p == null) return null;
            if (!string.IsNullOrWhiteSpace(p.Value)) return p.Value;
            // A non-blank Value wins; otherwise "uk" selects ValueUK and every other language,
            // including English, falls back to ValueRU.
            return CrossMultilingual.Current.CurrentCultureInfo.TwoLetterISOLanguageName switch
            {
                "ru" => p.ValueRU,
                "uk" => p.ValueUK,
                _ => p.ValueRU,
            };
        }
    }
}
