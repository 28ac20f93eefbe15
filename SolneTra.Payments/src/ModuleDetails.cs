using System.ComponentModel.Composition;
using SolneTra.Domain;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Payments
{
    /// <summary>
    /// This module's identification constants.
    /// </summary>
    [Export(typeof(IModuleDetails))]
    internal class ModuleDetails : IModuleDetails
    {
        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        public System.Guid ModuleId
        {
            // A fixed value, so the module keeps the same identity across runs; changing it makes
            // it a different module.
            get { return new System.Guid("A2C65710-F8F6-4F3C-A25D-5BD74686617E"); }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title {
            get { return "Payments & Liabilities"; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description {
            get { return "Module to manage a client’s Payments & Liabilities."; }
        }

        /// <summary>
        /// Gets the name of the assembly.
        /// </summary>
        public string AssemblyName {
            // This is the class name, not the assembly's name.
            get { return GetType().Name; }
        }

        /// <summary>
        ///     Current Library Version.
        /// </summary>
        public System.Version Version
        {
            // The version comes from the entry assembly, so it reports the host application's
            // version rather than this library's.
            get { return System.Reflection.Assembly.GetEntryAssembly().GetName().Version; }
        }

    }
}
