/*
 * Wraps an NLog logger behind the domain ILogger interface and exports it through MEF so other
 * parts can import it as ILogger. The constructor hides this assembly and the entry assembly from
 * NLog's call-site lookup, then obtains one named logger that every method forwards to at Error,
 * Info or Warn level.
 */
using Caliburn.Micro;
using SolneTra.Common.UI.ViewModels.Shared;
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using NLog;
using ILogger = SolneTra.Domain.Interfaces.ILogger;

namespace SolneTra.Common.UI
{
    [Export(typeof(ILogger))]
    public class Logger : ILogger
    {
        private readonly NLog.Logger innerLogger;

        public Logger()
        {
            // Hiding these assemblies makes NLog skip their stack frames when working out the call
            // site, so logged call-site information points past this wrapper.
            LogManager.AddHiddenAssembly(Assembly.GetExecutingAssembly());
            LogManager.AddHiddenAssembly(Assembly.GetEntryAssembly());

            this.innerLogger = LogManager.GetLogger("Logger");

        }

        public void Error(Exception exception)
        {
            // The exception's own message becomes the log text, with the exception attached for
            // its details.
            this.innerLogger.Error(exception, exception.Message);
        }

        public void Info(string format, params object[] args)
        {
            this.innerLogger.Info(format, args);
        }

        public void Warn(string format, params object[] args)
        {
            this.innerLogger.Warn(format, args);
        }

        public void ProcedureInitiated()
        {
            this.ProcedureInitiated(string.Empty);
        }

        public void ProcedureInitiated(string parameterFormat, params object[] args)
        {
            // A null or empty format logs the bare text and ignores any args.
            if (string.IsNullOrEmpty(parameterFormat))
            {
                this.innerLogger.Info("Procedure initiated");
                return;
            }

            // The caller's format is embedded in the NLog format string, so its placeholders are
            // filled from args; for example ("{0}", 5) logs "Procedure initiated, parameters : 5".
            this.innerLogger.Info($"Procedure initiated, parameters : {parameterFormat}", args);
        }

    }
}
