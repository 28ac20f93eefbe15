using System;

namespace SolneTra.Domain.Interfaces
{
    public interface IModuleDetails
    {
        /// <summary>
        /// The Module ID (must mach the Module ID defined within the AssemblyInfo.cs)
        /// </summary>
        Guid ModuleId { get; }

        /// <summary>
        /// The title of the module (e.g. VAT)
        /// </summary>
        string Title { get; }

        /// <summary>
        /// A description of what the module does
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Name of the assembly the module is loaded from.
        /// </summary>
        string AssemblyName { get; }

        /// <summary>
        /// Version 
        /// </summary>
        Version Version { get; }

    }
}
