/*
 * Static helpers for the UI: one encodes an image as BMP bytes, two supply fixed lists for title
 * and country pickers, and one maps a module type to an icon name. The methods share no state and
 * can be called in any order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace SolneTra.Common.UI
{
    using System;

    using Microsoft.Win32;

    using SolneTra.Domain;

    public static class UIFunctions
    {
        #region Images

        public static byte[] BitmapSourceToByteArray(BitmapSource image)
        {
            using (var stream = new MemoryStream())
            {
                // Encodes one frame as BMP, so the bytes are a BMP file regardless of the source
                // image's original format.
                var encoder = new BmpBitmapEncoder { Frames = { BitmapFrame.Create(image) } };
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        #endregion Images

        public static List<string> GetTitleList()
        {
            return new List<string> { "Mr", "Mrs", "Ms", "Miss", "Dr", "Other" };
        }

        public static List<string> GetCountries()
        {
            // Takes the English region name of every specific culture known to the system,
            // collapses duplicates where several cultures share a region (en-GB and cy-GB both
            // give one entry), and sorts the names; the contents depend on the machine's culture
            // data.
            var countryList = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => new RegionInfo(x.Name).EnglishName).Distinct().OrderBy(x => x).ToList();
            if (countryList == null)
                countryList = new List<string>();

            // Added because Cyprus is listed as Turkey and Northern Cyprus, but not Cyprus itself.
            if (!countryList.Contains("Cyprus")) countryList.Add("Cyprus");

            // Cyprus is appended after sorting, so when it is added it sits at the end rather than
            // in alphabetical order.
            return countryList;
        }

        public static string GetModuleIcon(ModuleType type)
        {
            // PAYE and Timesheet share an icon name; any value not listed throws
            // ArgumentOutOfRangeException.
            switch (type)
            {
                case ModuleType.CIS:
                    return "ChartAreaspline";
                case ModuleType.PAYE:
                    return "FormatListBulletedType";
                case ModuleType.Timesheet:
                    return "FormatListBulletedType";
                case ModuleType.None:
                    return "Teacher";
                case ModuleType.VAT:
                    return "Calculator";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }


    }
}
