/*
 * A plain tile model holding a client's Id, name and image, whose setters raise no change
 * notifications.
 */
using Caliburn.Micro;
using System.Windows.Media;

namespace SolneTra.Desktop.UI.ViewModels.Clients
{
    internal class ClientTileSmlViewMode : Screen
    {
        public int Id { get; set; }

        public string ClientName { get; set; }

        public DrawingImage ImageSource { get; set; }
    }
}
