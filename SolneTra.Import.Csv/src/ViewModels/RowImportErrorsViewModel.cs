using Caliburn.Micro;
using SolneTra.Import.Csv.Models;
using System.Collections.Generic;
using System.Linq;

namespace SolneTra.Import.Csv.ViewModels
{
    /// <summary>
    /// Lists the bulk rows that have errors; closes with true to import the other rows.
    /// </summary>
    internal class RowImportErrorsViewModel : Screen
    {
        public RowImportErrorsViewModel(IEnumerable<ImportPeriodData> rows)
        {
            Rows = rows.ToList();
        }

        public List<ImportPeriodData> Rows { get; }

        public void IgnoreAndContinue()
        {
            if (Parent is Screen screen)
                screen.TryClose(true);
        }

        public void Cancel()
        {
            if (Parent is Screen screen)
                screen.TryClose(false);
        }
    }
}
