/*
 * Constructing a session runs the MEF bootstrapper's composition and settings load; the session
 * then exposes the composed domain service and data repository, and can launch the desktop
 * executable with a given vrn.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Session
{
    public class DomainSession : MefBootstrapper
    {
        public DomainSession()
        {
        }

        public void LoadVATClient(string vrn)
        {
            // Looks for the executable next to this assembly's own file rather than in the working
            // directory, so both must be deployed in the same folder.
            string exePath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "SolneTra.Desktop.UI.exe");

            if (File.Exists(exePath))
            {
                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = vrn
                };

                Process.Start(processInfo);
            }
            else
            {
                MessageBox.Show("MTD SolneTra application was not located at the expected location",
                    "Start Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each read goes back to the container, so what callers receive follows the export's
        /// creation policy.
        /// </summary>
        public IDomainService DomainService => IoC.Get<IDomainService>();

        public IDataRepository DataRepository => IoC.Get<IDataRepository>();

    }
}
