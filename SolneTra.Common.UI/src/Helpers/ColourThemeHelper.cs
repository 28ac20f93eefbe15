/*
 * Applies MaterialDesign colour swatches to the running application by display name. Users see
 * friendly names such as "Deep Orange", and ToFriendlyName and ToRealName convert between those
 * and the library's lowercase swatch names. SetSwatch and SetSwatchAsync look up the swatch and
 * give some palettes white text on darker hues. They then replace the primary colour, and the
 * accent colour too when the swatch is accented. Last, they record in UseDarkForeground whether
 * the palette now in effect is yellow.
 */
namespace SolneTra.Common.UI.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Media;

    using MaterialDesignColors;
    using MaterialDesignThemes.Wpf;

    public static class ColourThemeHelper
    {
        public static Swatch GetSwatchFromName(string name)
        {
            // Returns null when no swatch matches the converted name.
            return new SwatchesProvider().Swatches.FirstOrDefault(x => x.Name == ToRealName(name));
        }

        public static void SetSwatch(string name)
        {
            var swatch = GetSwatchFromName(name);
            // An unknown name yields null, which passes through UpdateForegroundIfNeed and skips
            // every palette change.
            swatch = UpdateForegroundIfNeed(swatch);
            if (swatch != null)
            {
                var paletteHelper = new PaletteHelper();
                paletteHelper.ReplacePrimaryColor(swatch);
                if (swatch.IsAccented)
                {
                    paletteHelper.ReplaceAccentColor(swatch);
                }

                // The flag is read back after the replacement, so it reflects the palette now in
                // effect.
                UseDarkForeground = SetUseDarkForeground();
            }


        }

        public static async Task SetSwatchAsync(string name)
        {
            // Waits 100 ms, then runs the same steps as SetSwatch.
            await Task.Delay(100);
            var swatch = GetSwatchFromName(name);
            swatch = UpdateForegroundIfNeed(swatch);
            if (swatch != null)
            {
                var paletteHelper = new PaletteHelper();
                paletteHelper.ReplacePrimaryColor(swatch);
                if (swatch.IsAccented)
                {
                    paletteHelper.ReplaceAccentColor(swatch);
                }

                UseDarkForeground = SetUseDarkForeground();
            }


        }

        public static bool UseDarkForeground { get; private set; }

        public static List<string> GetSwtaches()
        {
            // Lists every swatch the library provides, in its order, as friendly names.
            return new SwatchesProvider().Swatches.Select(a=>ToFriendlyName(a.Name)).ToList();
        }

        private static string ToFriendlyName(string currentName)
        {
            var friendlyName = string.Empty;
            switch (currentName)
            {
                case "deeporange":
                    friendlyName = "Deep Orange";
                    break;
                case "lightblue":
                    friendlyName = "Light Blue";
                    break;
                case "deeppurple":
                    friendlyName = "Deep Purple";
                    break;
                case "lightgreen":
                    friendlyName = "Light Green";
                    break;
                case "bluegrey":
                    friendlyName = "Blue Grey";
                    break;
                default:
                    // Any other name just gets its first letter capitalised; for example, "indigo"
                    // becomes "Indigo".
                    friendlyName = UppercaseFirst(currentName);
                    break;
            }

            return friendlyName;
        }

        private static string ToRealName(string currentName)
        {
            switch (currentName)
            {
                case "Deep Orange":
                    return "deeporange";
                case "Light Blue":
                    return "lightblue";
                case "Deep Purple":
                    return "deeppurple";
                case "Light Green":
                    return "lightgreen";
                case "Blue Grey":
                    return "bluegrey";
                default:
                    // Reverses ToFriendlyName; for example, "Indigo" lowercases to "indigo". The
                    // five two-word names need their own cases because lowercasing alone would
                    // keep the space.
                    return currentName.ToLower();
            }
        }

        private static string UppercaseFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }


        private static bool SetUseDarkForeground()
        {
            var useDarkForeground = false;

            try
            {
                var palette = new PaletteHelper().QueryPalette();
                if (palette != null)
                {
                    // Only a yellow primary swatch sets a dark foreground; any exception while
                    // querying leaves the flag false.
                    if (palette.PrimarySwatch.Name == "yellow")
                    {
                        useDarkForeground = true;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return useDarkForeground;
        }

        private static Swatch UpdateForegroundIfNeed(Swatch swatch)
        {
            if (swatch == null)
            {
                return null;
            }

            // For these eight swatches, hues from the fifth onward get a white foreground.
            if (swatch.Name == "lightblue" || swatch.Name == "cyan" || swatch.Name == "green" || swatch.Name == "lightgreen" || swatch.Name == "lime" || swatch.Name == "amber" || swatch.Name == "grey" || swatch.Name == "orange")
            {
                var hues = new List<Hue>();
                var count = 0;
                foreach (var hue in swatch.PrimaryHues)
                {
                    count++;
                    // count is 1-based after the increment, so count < 5 keeps hues one to four as
                    // they are.
                    if (count < 5)
                    {
                        hues.Add(hue);
                    }
                    else
                    {
                        hues.Add(new Hue(hue.Name, hue.Color, Colors.White));
                    }
                }
                // Builds a new Swatch rather than altering the provider's, and keeps the accent
                // hues unchanged.
                return new Swatch(swatch.Name, hues, swatch.AccentHues);
            }

            return swatch;

        }
    }
}
