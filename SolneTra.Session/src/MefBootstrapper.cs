/*
 * Builds a MEF composition container over a fixed list of assemblies and plugs it into
 * Caliburn.Micro's service location, so IoC.Get and BuildUp calls resolve through it. The
 * constructor runs Initialize, which calls SelectAssemblies and then Configure. Only after that
 * can IoC resolve the data repository whose settings are then loaded synchronously. GetInstance
 * returns the first export for a contract, GetAllInstances returns every export, and BuildUp fills
 * the imports of an object that already exists.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace SolneTra.Session
{
    public class MefBootstrapper : BootstrapperBase
    {
        private CompositionContainer _container;

        /// <summary>
        /// Passing false to the base constructor means no WPF Application instance is required, so
        /// the session can be created from a host that is not an application.
        /// </summary>
        public MefBootstrapper()
            : base(false)
        {
            try
            {
                Initialize();
            }
            catch
            {

            }

            // Settings (the HMRC credentials among them) are loaded before the session is used; on
            // the thread pool, so waiting does not block on the caller's synchronisation context.
            var settings = IoC.Get<Domain.Interfaces.IDataRepository>().Settings;
            Task.Run(() => settings.InitialiseAsync(true)).Wait();
        }

        protected override void Configure()
        {
            _container = new CompositionContainer(new AggregateCatalog(AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>()));

            var batch = new CompositionBatch();

            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            // Registering the container itself lets composed parts import it and resolve further
            // exports.
            batch.AddExportedValue(_container);

            _container.Compose(batch);
        }

        protected override object GetInstance(Type service, string key)
        {
            // An empty key falls back to the type's contract name; for example, a request for
            // IWindowManager resolves under its full type name.
            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            try
            {
                var exports = _container.GetExportedValues<object>(contract);

                if (exports.Any())
                    return exports.First();
            }
            catch (Exception mefEx)
            {
                // A type load failure carries one loader exception per problem, so each message is
                // shown separately before control falls through to the throw.
                if (mefEx is ReflectionTypeLoadException)
                {
                    var loadEx = mefEx as ReflectionTypeLoadException;
                    var loaderExceptions = loadEx.LoaderExceptions;
                    if (loaderExceptions != null && loaderExceptions.Any())
                    {
                        foreach (var ex2 in loaderExceptions)
                        {
                            MessageBox.Show(ex2.Message, "Loader exception", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                    MessageBox.Show(mefEx.Message, "Loader exception", MessageBoxButton.OK, MessageBoxImage.Error);

            }

            // Reached both when no export matched the contract and after a composition failure has
            // been reported.
            throw new InvalidOperationException(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));
        }

        protected override void BuildUp(object instance)
        {
            _container.SatisfyImportsOnce(instance);
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            IEnumerable<Assembly> result;
            try
            {
                // If any single Assembly.Load fails, the whole list is discarded, leaving the
                // catalog empty so every later lookup fails.
                var assemblies = new List<Assembly>
                {
                    Assembly.GetExecutingAssembly(),
                    Assembly.Load("SolneTra.Common.UI"),
                    Assembly.Load("SolneTra.Data"),
                    Assembly.Load("SolneTra.Mailer"),
                    Assembly.Load("SolneTra.Hmrc.Api"),
                    Assembly.Load("SolneTra.Services")
                };

                result = assemblies;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                result = new List<Assembly>();
            }
            return result;
        }
    }
}
