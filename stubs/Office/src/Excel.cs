// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): the running Excel with its active
// sheet and window handle, a worksheet whose cells hold values, and a Range found by its address
// ("B2" or "$B$2") whose Value2 is the cell's value (a date is held as its OLE date number, as Excel does).
// Any address names a cell; a host sets the values.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public object ActiveSheet { get; set; }

        public int Hwnd { get; set; }
    }

    public class Worksheet
    {
        /// <summary>The cells by address: <c>sheet.Range["B2"].Value2</c>.</summary>
        public Cells Range { get; } = new Cells();
    }

    public class Cells
    {
        private readonly Dictionary<string, Range> byAddress = new Dictionary<string, Range>(StringComparer.OrdinalIgnoreCase);

        public Range this[string address]
        {
            get
            {
                var key = address.Replace("$", string.Empty).Trim();
                if (!byAddress.TryGetValue(key, out var range))
                    byAddress[key] = range = new Range();
                return range;
            }
        }
    }

    public class Range
    {
        public object Value2 { get; set; }
    }
}
