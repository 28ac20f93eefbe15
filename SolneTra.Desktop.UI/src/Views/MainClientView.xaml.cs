/*
 * Code-behind for the client list view. As the list scrolls, client tiles are marked visible once
 * they come into view, along with a few tiles after them, and tiles already marked are left alone.
 * Clicks and double-clicks pass the chosen tile or notification to the MainClientViewModel in
 * DataContext, and loading the control shows the Home tutorial tips.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Desktop.UI.ViewModels.Clients;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolneTra.Desktop.UI.Views
{
    /// <summary>
    /// Interaction logic for MainClientView.xaml
    /// </summary>
    public partial class MainClientView : UserControl
    {
        public MainClientView()
        {
            InitializeComponent();           
        }

        private void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ShowVisibleItems(sender);
        }

        /// <summary>
        /// The sender is the scroll viewer raising ScrollChanged, and its bounds are the viewport;
        /// tiles already marked visible are skipped entirely and don't affect the counts.
        /// </summary>
        private void ShowVisibleItems(object sender)
        {
            FrameworkElement scrollViewer = (FrameworkElement)sender;
           
            
            bool visibleItemFound = false;
            bool allItemsFound = false;
           
            int indexCount = 0;
           
            foreach (ClientTileViewModel eachItem in this.ExistingClients_Result.Items)
            {
                
                    if (eachItem.IsVisible == false)
                    {
                        FrameworkElement element =
                            (FrameworkElement)this.ExistingClients_Result
                                .ItemContainerGenerator
                                .ContainerFromItem(eachItem);

                        // Visibility is tested only until the first hidden tile after the visible
                        // run; from then on, each later tile counts toward the extra batch.
                        if (allItemsFound == false && IsFullyOrPartiallyVisible(element, scrollViewer))
                        {
                            visibleItemFound = true;
                        }
                        else if (visibleItemFound == true)
                        {
                            allItemsFound = true;
                        }


                        if (visibleItemFound == true)
                        {
                            if (allItemsFound == true)
                            {
                                // Past the visible run, at most 10 more tiles are marked, e.g.
                                // with tiles 5 to 8 in view and none marked yet, tiles 5 to 18
                                // become visible and the loop stops at tile 19.
                                if (++indexCount > 10)
                                {
                                    return;
                                }
                            }
                            eachItem.IsVisible = true;
                        }
                    }
               
            }
        }


        protected bool IsFullyOrPartiallyVisible(FrameworkElement child, FrameworkElement scrollViewer)
        {
            // The tile's rectangle is mapped into the scroll viewer's coordinates and tested
            // against the viewport, so a tile that shows even partly counts.
            Rect bounds = child.TransformToAncestor(scrollViewer).TransformBounds(new Rect(new Point(), child.RenderSize));
            Rect rect = new Rect(new Point(), scrollViewer.RenderSize);
            return rect.IntersectsWith(bounds);
        }

     

        private async void GridData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the DataContext is the expected view model; exceptions from these
            // async void handlers reach the dispatcher's unhandled-exception handler.
            if (DataContext is MainClientViewModel vm)
            {
                await vm.ViewClientAsync();
            }
        }

        /// <summary>
        /// A tile opens its client, as the View client button does for the selected one.
        /// </summary>
        private async void TileClick(object sender, RoutedEventArgs e) =>
            await ((MainClientViewModel)DataContext).DisplayClientSummaryAsync((ClientTileViewModel)((FrameworkElement)sender).DataContext);

        /// <summary>
        /// The clicked element's DataContext is the notification to dismiss.
        /// </summary>
        private async void DismissNotificationClick(object sender, RoutedEventArgs e) =>
            await ((MainClientViewModel)DataContext).DismissNotificationAsync((SolneTra.Domain.Models.NotificationEntity)((FrameworkElement)sender).DataContext);

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           // Runs on every Loaded event, which fires again each time the view is reattached to the
           // visual tree.
           await IoC.Get<ITutorialService>().DisplayTutorialTipsForSectionAsync(TutorialSections.Home, 0);
        }
    }
}
