/*
 * Screen that shows a list of strings under a title, which becomes its DisplayName.
 */
using Caliburn.Micro;
using System.Collections.Generic;

namespace SolneTra.Desktop.UI.ViewModels.Tutorial
{
    class BasicListViewModel : Screen
    {
        public BasicListViewModel(string title, List<string> items)
        {
            this.DisplayName = title;
            this.Items = items;
        }

        public List<string> Items { get; }
    }
}
