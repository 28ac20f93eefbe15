/*
 * Code-behind for the create-account view: the constructor only calls InitializeComponent, which
 * builds the controls declared in the matching XAML, so the class adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Caliburn.Micro;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Desktop.UI.ViewModels.Clients;
using SolneTra.Domain.Interfaces;
using TextBox = System.Windows.Controls.TextBox;

namespace SolneTra.Desktop.UI.Views
{
    /// <summary>
    /// Interaction logic for CreateAccountView.xaml 
    /// </summary>
    public partial class CreateAccountView
    {
        public CreateAccountView()
        {
            
            InitializeComponent();
        }

    }
}
