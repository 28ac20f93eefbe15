// Stand-in for Caliburn.Micro 3's BootstrapperBase (WPF): wires IoC to the overrides and the WPF application events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>Adds to AssemblySource the assemblies it lacks, hooks the application (when used), runs Configure and points IoC here; runs once.</summary>
        public void Initialize()
        {
            if (isInitialized) return;
            isInitialized = true;
            AssemblySource.Instance.AddRange(SelectAssemblies().Except(AssemblySource.Instance).ToList());
            if (useApplication) PrepareApplication();
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        private void PrepareApplication()
        {
            var application = Application.Current;
            if (application == null) return;
            var dispatcher = application.Dispatcher;
            Execute.Dispatch = action =>
            {
                if (dispatcher.CheckAccess()) action();
                else dispatcher.Invoke(action);
            };
            application.Startup += OnStartup;
            application.Exit += OnExit;
            application.DispatcherUnhandledException += OnUnhandledException;
        }

        protected virtual void Configure() { }

        protected virtual IEnumerable<Assembly> SelectAssemblies() => new[] { GetType().Assembly };

        /// <summary>
        /// With no override, asking for IWindowManager (as DisplayRootViewFor does) passes an
        /// interface to Activator.CreateInstance, which throws. Caliburn.Micro's default maps
        /// IWindowManager to WindowManager first.
        /// </summary>
        protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected virtual void OnExit(object sender, EventArgs e) { }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) { }

        /// <summary>Shows the view model resolved from IoC as the main window.</summary>
        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null) =>
            IoC.Get<IWindowManager>().ShowWindow(IoC.GetInstance(typeof(TViewModel), null), null, settings);
    }
}
