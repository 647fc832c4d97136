using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

using UnityDebug = UnityEngine.Debug;

namespace Calrinia.Stream.Client.Utilities
{
    /// <summary>
    /// Trace utilities.
    /// </summary>
    static class Trace
    {
        /// <summary>
        /// @brief Writes a trace level logging message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="func">The invoking function name.</param>
        /// <param name="file">The invoking file path.</param>
        /// <param name="line">The invoking line number.</param>
        public static void Log(string message,
            [CallerMemberName] string func = "",
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0)
        {
            // The compiler fills the caller arguments; only the message is written to Unity's log.
            UnityDebug.Log(message);
        }

        /// <summary>
        /// @brief Writes a warning level logging message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="func">The invoking function name.</param>
        /// <param name="file">The invoking file path.</param>
        /// <param name="line">The invoking line number.</param>
        public static void LogWarning(string message,
            [CallerMemberName] string func = "",
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0)
        {
            // Same parameter order as Log: member name, file path, line.
            UnityDebug.LogWarning(message);
        }

        /// <summary>
        /// @brief Writes an error level logging message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="func">The invoking function name.</param>
        /// <param name="file">The invoking file path.</param>
        /// <param name="line">The invoking line number.</param>
        public static void LogError(string message,
            [CallerMemberName] string func = "",
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0)
        {
            // Here the member name comes before the file path, matching the other Trace methods.
            UnityDebug.LogError(message);
        }
    }
}
