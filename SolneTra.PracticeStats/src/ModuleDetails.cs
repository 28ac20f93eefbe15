/*
 * Describes this module to the host as a MEF export of IModuleDetails, with a fixed GUID, title
 * and description; the name and version are worked out on each read.
 */
using System;
using System.ComponentModel.Composition;
using SolneTra.Domain.Interfaces;

namespace SolneTra.PracticeStats
{
    /// <summary>
    /// Exported so it can be used by the presentation/application layer.
    /// </summary>
    [Export(typeof(IModuleDetails))]
    internal class ModuleDetails: IModuleDetails
    {
        public Guid ModuleId => new Guid("1B6E3441-E846-40FB-8628-FBD641B44AB8");
        public string Title => "Practice Details";
        public string Description => "Module to provide various practice statistical information.";
        public string AssemblyName => GetType().Name;
        /// <summary>
        /// Reads the entry assembly's version, so the value follows the host application rather
        /// than this library.
        /// </summary>
        public Version Version => System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
    }
}
