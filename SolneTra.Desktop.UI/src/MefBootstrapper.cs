/*
 * Starts the WPF application through Caliburn.Micro and connects it to one MEF container. During
 * Initialize the base class runs SelectAssemblies and then Configure. The chosen assemblies feed
 * AssemblySource, and Configure builds a catalog from them and adds shared window-manager,
 * event-aggregator and container exports. After that, GetInstance, GetAllInstances and BuildUp
 * answer every IoC lookup from that container. OnStartup shows a splash, calls BuildEF and opens
 * the shell; OnExit signs out and saves settings before cleanup, and OnUnhandledException reports
 * errors and keeps the application running.
 */
using Caliburn.Micro;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using SolneTra.Common.UI.Controls;
using SolneTra.Common.UI.Interfaces;
using SolneTra.Desktop.UI.Utilities;
using SolneTra.Desktop.UI.ViewModels;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Environment = System.Environment;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Threading.Tasks;

namespace SolneTra.Desktop.UI
{
  public class MefBootstrapper : BootstrapperBase
  {
    /// <summary>
    /// Created once in Configure; every resolution method below assumes Configure has already run.
    /// </summary>
    private CompositionContainer _container;

    /// <summary>
    /// Passing true makes the base class attach to the WPF Application's startup, exit and
    /// dispatcher-exception events, which is how OnStartup, OnExit and OnUnhandledException get
    /// called.
    /// </summary>
    public MefBootstrapper()
      : base(true)
    {
      // Initialize runs SelectAssemblies and Configure, so the container exists once the
      // constructor returns.
      this.Initialize();
      // Registers NumericTextBox with Caliburn's name conventions: name-based bindings target
      // ValueProperty, action parameters read its Value, and DataContextChanged is its default
      // trigger event.
      ConventionManager.AddElementConvention<NumericTextBox>(NumericTextBox.ValueProperty, "Value", "DataContextChanged");
    }

    protected override void Configure()
    {
      // AssemblySource.Instance holds the assemblies from SelectAssemblies, each wrapped in its
      // own catalog so exports from all of them are discovered together.
      _container = new CompositionContainer(new AggregateCatalog(
        AssemblySource.Instance.Select<Assembly, AssemblyCatalog>(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>()
      ));
      // Values added through the batch are single shared instances, so every import of
      // IWindowManager or IEventAggregator gets the same object; the container also exports itself
      // so parts can resolve further parts.
      CompositionBatch batch = new CompositionBatch();
      batch.AddExportedValue<IWindowManager>(new SolneTra.Desktop.UI.Utilities.SolneTraWindowManager());
      batch.AddExportedValue<IEventAggregator>(new EventAggregator());
      batch.AddExportedValue<CompositionContainer>(_container);
      _container.Compose(batch);
    }

    protected override object GetInstance(Type service, string key)
    {
      // An explicit key wins; otherwise the contract name comes from the type, which is its full
      // type name, matching how MEF names typed exports.
      string contractName = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
      try
      {
        IEnumerable<object> exportedValues = _container.GetExportedValues<object>(contractName);
        // When several exports match a contract, only the first is returned.
        if (exportedValues.Any<object>())
          return exportedValues.First<object>();
      }
      catch (Exception ex)
      {
        // A type load failure hides its real causes in LoaderExceptions, so each one is shown in
        // its own box; other errors show their own message.
        if (ex is ReflectionTypeLoadException)
        {
          Exception[] loaderExceptions = (ex as ReflectionTypeLoadException).LoaderExceptions;
          if (loaderExceptions != null && loaderExceptions.Any<Exception>())
          {
            foreach (Exception exception in loaderExceptions)
              MessageBox.Show(exception.Message, "Loader exception", MessageBoxButton.OK, MessageBoxImage.Hand);
          }
        }
        else
          MessageBox.Show(ex.Message, "Loader exception", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
      // Reached both when nothing is exported under the name and after an error has been shown, so
      // callers get an exception rather than null.
      throw new InvalidOperationException(string.Format("Could not locate any instances of contract {0}.", contractName));
    }

    /// <summary>
    /// Unlike GetInstance, this ignores keys and lets container errors propagate; no exports gives
    /// an empty sequence.
    /// </summary>
    protected override IEnumerable<object> GetAllInstances(Type service) => _container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));

    protected override void BuildUp(object instance) => AttributedModelServices.SatisfyImportsOnce(_container, instance);

    protected override void OnStartup(object sender, StartupEventArgs e)
    {
      try
      {
                // The image is picked for the screen's DPI; Show(true, true) closes the splash
                // automatically once the application has loaded and keeps it topmost.
                SplashScreen splashScreen = new SplashScreen(GetSpalshImg());
                splashScreen.Show(true, true);

                // Runs before the shell is shown; if this or any resolution fails, the message box
                // reports it and the application shuts down.
                IoC.Get<IDataRepository>().BuildEF();
                DisplayRootViewFor<ShellViewModel>();
            }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "MTD SolneTra - Start up error", MessageBoxButton.OK, MessageBoxImage.Hand);
        Application.Current.Shutdown();
      }
    }

    protected override IEnumerable<Assembly> SelectAssemblies()
    {
      IEnumerable<Assembly> assemblies;
      try
      {
        // CT mode loads a smaller module set, with SolneTra.CT in place of the VAT, payments and
        // import modules.
        if (this.IsRunningForCT)
        {
          List<Assembly> assemblyList = new List<Assembly>();
          assemblyList.Add(Assembly.GetExecutingAssembly());
          assemblyList.Add(Assembly.Load("SolneTra.Common.UI"));
          assemblyList.Add(Assembly.Load("SolneTra.PracticeStats"));
          assemblyList.Add(Assembly.Load("SolneTra.CT"));
          assemblyList.Add(Assembly.Load("SolneTra.Submissions"));
          assemblyList.Add(Assembly.Load("SolneTra.Blank"));
          assemblyList.Add(Assembly.Load("SolneTra.Data"));
          assemblyList.Add(Assembly.Load("SolneTra.Hmrc.Api"));
          assemblyList.Add(Assembly.Load("SolneTra.Services"));
          assemblyList.Add(Assembly.Load("SolneTra.Mailer"));
          assemblyList.Add(Assembly.Load("SolneTra.Printing"));
          assemblies = assemblyList;
        }
        else
        {
          List<Assembly> assemblyList = new List<Assembly>();
          assemblyList.Add(Assembly.GetExecutingAssembly());
          assemblyList.Add(Assembly.Load("SolneTra.Common.UI"));
          assemblyList.Add(Assembly.Load("SolneTra.PracticeStats"));
          assemblyList.Add(Assembly.Load("SolneTra.VAT"));
          assemblyList.Add(Assembly.Load("SolneTra.Submissions"));
          assemblyList.Add(Assembly.Load("SolneTra.Blank"));
          assemblyList.Add(Assembly.Load("SolneTra.Data"));
          assemblyList.Add(Assembly.Load("SolneTra.Hmrc.Api"));
          assemblyList.Add(Assembly.Load("SolneTra.Services"));
          assemblyList.Add(Assembly.Load("SolneTra.Mailer"));
          assemblyList.Add(Assembly.Load("SolneTra.Payments"));
          assemblyList.Add(Assembly.Load("SolneTra.Printing"));
          assemblyList.Add(Assembly.Load("SolneTra.Import"));
          assemblyList.Add(Assembly.Load("SolneTra.Import.Csv"));
          assemblyList.Add(Assembly.Load("SolneTra.Import.Excel"));
          assemblyList.Add(Assembly.Load("SolneTra.Import.Solar"));
          assemblyList.Add(Assembly.Load("SolneTra.Import.Sage"));
          List<Assembly> selfEmploymentModular = assemblyList;
          // These modules are loaded only when their DLL exists; the path is relative, so it is
          // looked up in the current working directory.
          if (File.Exists("SolneTra.SelfEmployment.dll"))
            selfEmploymentModular.Add(Assembly.Load("SolneTra.SelfEmployment"));
          if (File.Exists("SolneTra.Services.SelfEmployment.dll"))
            selfEmploymentModular.Add(Assembly.Load("SolneTra.Services.SelfEmployment"));
          assemblies = selfEmploymentModular;
        }
      }
      catch (Exception ex)
      {
        // Any assembly that fails to load leaves an empty list, so the catalog holds no parts and
        // the IoC lookups in OnStartup fail with the "Could not locate" error, which shuts the
        // application down.
        MessageBox.Show(ex.Message, "MTD SolneTra - Startup Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        assemblies = new List<Assembly>();
      }
      return assemblies;
    }

    protected override void OnUnhandledException(
      object sender,
      DispatcherUnhandledExceptionEventArgs e)
    {
      try
      {
        // Logging failures are swallowed so they cannot stop the user from being told about the
        // error.
        IoC.Get<ILogger>().Error(e.Exception);
      }
      catch
      {
      }
      try
      {
        // The application's own dialog is tried first; if it cannot be resolved or shown, a plain
        // message box is the fallback.
        IoC.Get<IMessagingService>().ShowMessage("Unhandled exception:" + Environment.NewLine + Environment.NewLine + e.Exception.Message, DialogType.Error);
      }
      catch
      {
        MessageBox.Show("Unhandled exception:" + Environment.NewLine + Environment.NewLine + e.Exception.Message, "Application error", MessageBoxButton.OK);
      }
      // Marking the exception handled keeps the dispatcher, and so the application, running.
      e.Handled = true;
    }

    /// <summary>
    /// Waits for the sign-out and settings save to finish before deleting the invoice folder, so
    /// the process does not end first.
    /// </summary>
    protected override void OnExit(object sender, EventArgs e)
    {
      // Both services are resolved on the calling thread before the background task starts.
      IDataRepository dataRepository = IoC.Get<IDataRepository>();
      IPrintingService printingService = IoC.Get<IPrintingService>();
      // Running the async work on a pool thread means its continuations don't need the UI thread,
      // which is blocked here by GetResult, so the wait cannot deadlock.
      Task.Run(async () =>
      {
        await dataRepository.Users.SignOutAsync();
        // Settings are saved only when user settings are loaded.
        if (dataRepository.Settings.UserSettings != null)
          await dataRepository.Settings.UserSettings.SaveAsync();
      }).GetAwaiter().GetResult();
      // Runs only after sign-out and save complete; an exception from them is rethrown by
      // GetResult and skips this step.
      printingService.DeleteInvoiceFolder();
    }

    private string GetSpalshImg()
    {
      try
      {
        // WPF keeps the system DPI in a non-public static Dpi property, read here by reflection;
        // dividing by 96 gives the scale, e.g. 144 DPI gives 1.5 and so splash150.
        double scale = (double) decimal.Divide((int) typeof (SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null), 96M);
        if (scale <= 1.24)
          return "/Resources/splash100.png";
        if (scale >= 1.25 && scale <= 1.49)
          return "/Resources/splash125.png";
        // Scales from 1.5 to 1.99 use the 150 image, and anything else that reaches this line uses
        // the 200 one, e.g. 192 DPI gives 2.0 and splash200.
        return !(scale >= 1.5 && scale <= 1.99) ? "/Resources/splash200.png" : "/Resources/splash150.png";
      }
      catch
      {
        // If reflection fails, the 100% image is used.
        return "/Resources/splash100.png";
      }
    }

    private bool IsRunningForCT
    {
      get
      {
        // CodeBase is a URI, so it is converted to a local path; the ct.mode marker file is looked
        // for beside the executing assembly, not in the current directory.
        return File.Exists(Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "ct.mode"));
      }
    }
  }
}
