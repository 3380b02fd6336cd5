/*
 * Writes leveled log lines to the console in the form "level caller: message". The calling
 * member's name is filled in at each call site through CallerMemberName.
 */
using System.Runtime.CompilerServices;

namespace TordaVan.Helpers
{
    public static class LogHelper
    {
        public enum LogLevel { Trace, Debug, Info, Warning, Error }

        /// <summary>
        /// Messages below this level are dropped; with the default Info, Trace and Debug calls
        /// print nothing.
        /// </summary>
        public static LogLevel CurrentLevel = LogLevel.Info;

        public static void Trace(string message = "", [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Trace, message, caller);
        }

        public static void Debug(string message = "", [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Debug, message, caller);
        }

        public static void Info(string message = "", [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Info, message, caller);
        }

        public static void Warning(string message = "", [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Warning, message, caller);
        }

        private static void Write(LogLevel level, string message, string caller)
        {
            // Compares by enum order, with Trace lowest and Error highest.
            if (level >= CurrentLevel)
            {
                Console.WriteLine($"{level} {caller}: {message}");
            }
        }
    }
}
