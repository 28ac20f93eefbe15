// Stand-in for MaterialDesignThemes.Wpf's PaletteHelper and Palette: remembers the primary swatch applied, changes no brushes.
using MaterialDesignColors;

namespace MaterialDesignThemes.Wpf
{
    public class Palette
    {
        public Palette(Swatch primarySwatch)
        {
            PrimarySwatch = primarySwatch;
        }

        public Swatch PrimarySwatch { get; }
    }

    public class PaletteHelper
    {
        private static Swatch primary;

        public void ReplacePrimaryColor(Swatch swatch) => primary = swatch;

        public void ReplaceAccentColor(Swatch swatch)
        {
        }

        /// <summary>The primary swatch last applied; null before any.</summary>
        public Palette QueryPalette() => primary == null ? null : new Palette(primary);
    }
}
