/*
 * Describes the Submissions module to a MEF composition host, which finds it through the
 * IModuleDetails export. Each property computes its value on every read, so there is no shared
 * state and no required call order.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Submissions
{
    [Export(typeof(IModuleDetails))]
    class ModuleDetails : IModuleDetails
    {
        #region Public Properties

        public Guid ModuleId
        {
            get
            {
                // A new Guid is parsed from the same literal on each read, so the module id stays
                // constant.
                return new Guid("9770A9C8-136D-41D7-A01B-4BAE3D66F70F");
            }
        }

        public string Title
        {
            get
            {
                return "Submissions";
            }
        }

        public string Description
        {
            get
            {
                return "Module to provide UI and process workflow for HMRC API submissions.";
            }
        }

        public string AssemblyName
        {
            get
            {
                // GetType().Name yields the runtime class name, "ModuleDetails", not an assembly
                // name.
                return GetType().Name;
            }
        }

        public Version Version
        {
            get
            {
                // The version comes from the process's entry assembly, so it reports the host
                // application's version rather than this module's assembly.
                return Assembly.GetEntryAssembly().GetName().Version;
            }
        }

        #endregion Public Properties
    }
}
