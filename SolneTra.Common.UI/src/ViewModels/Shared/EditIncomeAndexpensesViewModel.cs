/*
 * Screen whose only state is a settable Title, initialised to Income.
 */
using Caliburn.Micro;

namespace SolneTra.Common.UI.ViewModels.Shared
{
    public class EditIncomeAndexpensesViewModel : Screen
    {
        public EditIncomeAndexpensesViewModel()
        {
            Title = "Income";
        }

        public string Title { get; set; }
    }
}
