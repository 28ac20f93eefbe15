using System;
using System.Windows;
using System.Windows.Controls;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.Views
{
    /// <summary>
    /// The actions taking an argument (the business type, the clicked recent item) are called from here.
    /// </summary>
    public partial class SideClientView : UserControl
    {
        public SideClientView()
        {
            InitializeComponent();
        }

        private SideClientViewModel Model => (SideClientViewModel)DataContext;

        private async void AddBusinessClientClick(object sender, RoutedEventArgs e) =>
            await Model.AddBusinessClientAsync((BusinessType)Enum.Parse(typeof(BusinessType), (string)((Button)sender).Tag));

        private async void RecentItemClick(object sender, RoutedEventArgs e) =>
            await Model.LoadClientAsync((RecentItemViewModel)((Button)sender).DataContext);
    }
}
