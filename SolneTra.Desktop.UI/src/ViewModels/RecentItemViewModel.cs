/*
 * Holds one recently accessed item: its client, module, related entity and last access time, with
 * the icon looked up from the module type on every read.
 */
using Caliburn.Micro;
using SolneTra.Common.UI;
using SolneTra.Domain;
using System;

namespace SolneTra.Desktop.UI.ViewModels
{
    internal class RecentItemViewModel : Screen
    {
        public string ClientName { get; set; }

        public string Description { get; set; }

        public ModuleType ModuleType { get; set; }

        public string Icon { get { return UIFunctions.GetModuleIcon(ModuleType); } }

        public int ClientId { get; set; }

        public int RelatedEntityId { get; set; }

        public DateTime LastAccessed { get; set; }
    }
}
