/*
 * Splits a bound list of client tile view models into groups sized to fit an available width. The
 * multi-binding supplies the list as its first value and the width as its second, and the
 * converter returns consecutive sub-lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SolneTra.Desktop.UI.ViewModels.Clients;

namespace SolneTra.Desktop.UI.Converter
{
    class ListToGroupConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var sourceList = values[0] as IEnumerable<ClientTileViewModel>;
            // The width is read from its text form, so any value whose text parses as a double is
            // accepted.
            var width = double.Parse(values[1].ToString());

            // A width of zero or less, or a first value that is not a tile list, yields null
            // instead of groups.
            if (sourceList != null && width>0)
            {
                // Each tile is allowed 320 units of width, so a width of 1000 gives 3 per group; a
                // width under 320 truncates to 0, and Math.Max lifts that to 1.
                var channelInGroup = (int) Math.Truncate(width/320);
                return SplitList(sourceList.ToList(), Math.Max(channelInGroup, 1));
            }

            return null;
        }

        private IEnumerable<List<T>> SplitList<T>(List<T> locations, int nSize = 7)
        {
            for (var i = 0; i < locations.Count; i += nSize)
            {
                // The last chunk takes the remainder, so 7 items in groups of 3 give 3, 3 and 1.
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
