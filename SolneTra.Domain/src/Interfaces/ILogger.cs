using System;

namespace SolneTra.Domain.Interfaces
{
    /// <summary>
    /// Logging interface
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes an error to the log
        /// </summary>
        /// <param name="exception">The exception</param>
        void Error(Exception exception);

        /// <summary>
        /// Writes an information to the log
        /// </summary>
        /// <param name="format">Either plain text or string format</param>
        /// <param name="args">Any arguments required for a string format message</param>
        void Info(string format, params object[] args);

        /// <summary>
        /// Writes a warning to the log
        /// </summary>
        /// <param name="format">Either plain text or string format</param>
        /// <param name="args">Any arguments required for a string format message</param>
        void Warn(string format, params object[] args);

        /// <summary>
        /// Writes to the log stating that a procedure was initiated
        /// </summary>
        void ProcedureInitiated();

        /// <summary>
        /// Writes to the log stating that a procedure was initiated with parameters
        /// </summary>
        /// <param name="parameterFormat">Any parameters that were used</param>
        /// <param name="args">Parameter values</param>
        void ProcedureInitiated(string parameterFormat, params object[] args);

    }
}
