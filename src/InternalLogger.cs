/*
 * Passes messages to Trace.WriteLine with the TraceLevel's name as the category, so listeners
 * print lines such as "Error: text"; the exception overload logs the exception's ToString at
 * Error.
 */
using System;
using System.Diagnostics;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Writes the library's diagnostics to System.Diagnostics.Trace.
    /// </summary>
    internal static class InternalLogger
    {
        internal static void LogMessage(string message, TraceLevel level)
        {
            Trace.WriteLine(message, level.ToString());
        }

        internal static void LogMessage(Exception exception)
        {
            LogMessage(exception.ToString(), TraceLevel.Error);
        }
    }
}
