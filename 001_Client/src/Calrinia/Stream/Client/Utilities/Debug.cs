using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

using UnityDebug = UnityEngine.Debug;

namespace Calrinia.Stream.Client.Utilities
{
    /// <summary>
    /// Formats
    /// </summary>
    static class Fmt
    {
        /// <summary>
        /// Arguments file, line, function and message in that order, so ("Foo.cs", 42, "Run",
        /// "started") gives "Foo.cs(42): [Run] started".
        /// </summary>
        public static readonly string LogFormat = "{0}({1}): [{2}] {3}";
    }

    /// <summary>
    /// @brief Defines debugging utilities.
    /// </summary>
    static class Debug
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
            // The compiler fills the caller arguments at each call site; callers pass only the
            // message, and only the message goes to Unity's log.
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
            [CallerFilePath] string file = "",
            [CallerMemberName] string func = "",
            [CallerLineNumber] int line = 0)
        {
            // Unlike Log and LogWarning, the file path comes before the member name here, which
            // matters only to callers passing these arguments by position.
            UnityDebug.LogError(message);
        }

        /// <summary>
        /// @brief Breaks the execution when condition is not `true`.
        /// </summary>
        /// <param name="condition">The condition to assert.</param>
        public static void Assert(bool condition)
        {
            // A passing condition returns at once and logs nothing.
            if (condition)
            {
                return;
            }

            LogError("Assertion failed");

            // Breaks only when a debugger is attached; otherwise the error is logged and execution
            // continues, so a failed assertion never throws.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// @brief Breaks the execution when condition is not `true` logging a
        ///     message.
        /// </summary>
        /// <param name="condition">The condition to assert.</param>
        /// <param name="message">The message to log.</param>
        public static void Assert(bool condition, string message)
        {
            if (condition)
            {
                return;
            }

            // Same as the single-argument overload, but logs the caller's message instead of the
            // fixed text.
            LogError(message);

            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
    }

    /// <summary>
    /// @brief Defines assertions method.
    /// </summary>

    public static class Assertions
    {
        public static void Assert(bool condition)
        {
        }

        public static void Assert(bool condition, string message)
        {
        }
    }
}
