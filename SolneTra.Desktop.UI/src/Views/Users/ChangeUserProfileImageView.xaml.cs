/*
 * A WPF control that forwards clicks: a stored image passes its sender to the view model's
 * SetImageToViewer, and the use-image button calls the Viewer's own SetViewableCaptureImage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolneTra.Desktop.UI.ViewModels.Users;

namespace SolneTra.Desktop.UI.Views.Users
{
    public partial class ChangeUserProfileImageView : UserControl
    {
        public ChangeUserProfileImageView()
        {
            InitializeComponent();
        }

        private void StoredImageClick(object sender, MouseButtonEventArgs e) => ((ChangeUserProfileImageViewModel)DataContext).SetImageToViewer(sender);

        private void UseImageClick(object sender, RoutedEventArgs e) => Viewer.SetViewableCaptureImage();
    }
}
