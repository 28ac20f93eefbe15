// Under Mono, System.Web's HttpUtility (used by SolneTra.Hmrc.Api ApiCore and the sign-in view model) looks its encoder up in the
// web configuration on first use, and doing so swaps the process's configuration system: App.config's appSettings
// (DataPath, the server addresses) read empty from then on. Setting the encoder once, as the test assembly loads,
// keeps them.
using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace SolneTra.Tests.Api
{
    internal static class MonoWebEncoder
    {
        [ModuleInitializer]
        internal static void Set() => System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
    }
}
