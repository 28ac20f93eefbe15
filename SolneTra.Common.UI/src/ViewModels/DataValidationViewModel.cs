/*
 * Shows a list of data validation results in a dialog titled as a validation exception, and Ok
 * closes it with a true result. The validations are copied into a bindable collection once, at
 * construction.
 */
using System.Collections.Generic;

using Caliburn.Micro;

using SolneTra.Domain;

namespace SolneTra.Common.UI.ViewModels
{
    internal class DataValidationViewModel : Screen
    {
        public DataValidationViewModel(IEnumerable<DataValidation> validations)
        {
            DisplayName = "Data validations exception";
            Validations = new BindableCollection<DataValidation>(validations);
        }

        public BindableCollection<DataValidation> Validations { get; private set; }

        public void Ok()
        {
            TryClose(true);
        }
    }
}
