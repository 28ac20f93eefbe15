// Stand-in for MaterialDesignColors' Swatch, Hue and SwatchesProvider: the palette names, with no colours of their own.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace MaterialDesignColors
{
    public class Hue
    {
        // The colours are kept as object, so a Hue can be made where WPF's Color type cannot be loaded (Mono).
        private readonly object color;
        private readonly object foreground;

        public Hue(string name, Color color, Color foreground)
        {
            Name = name;
            this.color = color;
            this.foreground = foreground;
        }

        public string Name { get; }

        public Color Color => (Color)color;

        public Color Foreground => (Color)foreground;
    }

    public class Swatch
    {
        public Swatch(string name, IEnumerable<Hue> primaryHues, IEnumerable<Hue> accentHues)
        {
            Name = name;
            PrimaryHues = primaryHues.ToList();
            AccentHues = accentHues.ToList();
        }

        public string Name { get; }

        public IEnumerable<Hue> PrimaryHues { get; }

        public IEnumerable<Hue> AccentHues { get; }

        public bool IsAccented => AccentHues.Any();
    }

    public class SwatchesProvider
    {
        private static readonly string[] Names =
        {
            "yellow", "amber", "deeporange", "lightblue", "teal", "cyan", "pink", "green", "deeppurple", "indigo",
            "lightgreen", "blue", "lime", "red", "orange", "purple", "bluegrey", "grey", "brown"
        };

        public IEnumerable<Swatch> Swatches { get; } = Names.Select(x => new Swatch(x, new Hue[0], new Hue[0])).ToList();
    }
}
