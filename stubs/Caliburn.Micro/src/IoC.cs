// Stand-in for Caliburn.Micro 3's IoC, Execute and AssemblySource (no WPF types, so they load under Mono).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>The service locator; a bootstrapper (or a test) sets the delegates.</summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) => throw new InvalidOperationException("IoC is not initialized.");

        public static Func<Type, IEnumerable<object>> GetAllInstances = service => throw new InvalidOperationException("IoC is not initialized.");

        public static Action<object> BuildUp = instance => throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null) => (T)GetInstance(typeof(T), key);
    }

    /// <summary>Runs actions on the UI thread; with no dispatcher set (as here) they run directly.</summary>
    public static class Execute
    {
        /// <summary>Set by the bootstrapper when a WPF application runs.</summary>
        internal static Action<System.Action> Dispatch = action => action();

        public static void OnUIThread(this System.Action action) => Dispatch(action);

        public static void BeginOnUIThread(this System.Action action) => Dispatch(action);

        public static Task OnUIThreadAsync(this System.Action action)
        {
            var completion = new TaskCompletionSource<object>();
            try
            {
                Dispatch(action);
                completion.SetResult(null);
            }
            catch (Exception ex)
            {
                completion.SetException(ex);
            }
            return completion.Task;
        }
    }

    /// <summary>The assemblies searched for views and parts, filled from the bootstrapper's SelectAssemblies.</summary>
    public static class AssemblySource
    {
        public static readonly BindableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }
}
