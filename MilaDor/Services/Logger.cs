/*
 * Appends timestamped lines to a text log under the app data directory and echoes them to the
 * console, swallowing any write failure. The static constructor fixes the file name once from the
 * local date in yyMMdd form, so a process that keeps running into the next day keeps writing to
 * the same file. The Error overloads also pass the exception to AC.TrackError before logging at
 * ERROR level.
 */
using MilaDor.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace MilaDor.Services
{
    public abstract class Logger
    {
        static Logger()
        {
            var logsDir = Path.Combine(FileSystem.AppDataDirectory, "logs");
            Directory.CreateDirectory(logsDir);
            _logPath = Path.Combine(logsDir, $"log{DateTime.Now.ToString("yyMMdd")}.txt");
        }
        private static string _logPath;

		[HandleExceptions]
        public static string GetLogs(int maxSize = Int32.MaxValue)
        {
            return ReadLogs(maxSize);
        }

        /// <summary>
        /// A call with no arguments binds to this overload, not to the one with the optional
        /// parameter, so it returns the whole file.
        /// </summary>
        public static string GetLogs() => File.ReadAllText(_logPath);

        public static void Log(string msg, Exception ex = null, string level = "INFO")
        {
            try
            {
                if (ex != null)
                    msg = msg + Environment.NewLine + ex.ToString();
                string line = $"[{DateTime.Now}]: {level}: {msg}{Environment.NewLine}";
                File.AppendAllText(_logPath, line);
                Console.WriteLine(line);
            }
            catch { }
        }

        internal static void Clear()
        {
            try { File.WriteAllText(_logPath, ""); } catch { }
        }

        public static void Debug(string msg, Exception ex = null, string level = "INFO")
        {
        }
        public static void Error(string msg, Exception ex = null)
        {
            if (ex != null)
                AC.TrackError(ex, ("Message", msg));
            Log(msg, ex, "ERROR");
        }

        public static void Error(Exception ex, [CallerMemberName]string caller = "Uncknown Action")
        {
            AC.TrackError(ex, ("Message", $"{caller} error: {ex.Message}"));
            Log("Error on " + caller, ex, "ERROR");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string ReadLogs(int maxSize = Int32.MaxValue)
        {
            var logs = File.ReadAllText(_logPath);
            if (logs.Length>maxSize)
                logs = logs.Substring(logs.Length - maxSize);
            return logs;
        }
    }
}
