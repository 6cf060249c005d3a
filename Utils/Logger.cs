using System;
using System.IO;
using SolmeDor.Configs;

namespace Utils
{
    /// <summary>
    /// Appends timestamped lines to ElveRen.log in the application data folder; a failed write is
    /// dropped so logging never stops the caller.
    /// </summary>
    public static class Logger
    {
        private static readonly object Locker = new object();

        public static string LogFile
        {
            get { return Path.Combine(PathConfig.ApplicationDataDirectory, "ElveRen.log"); }
        }

        public static void Message<T>(string message)
        {
            write(typeof(T).Name, "INFO", message);
        }

        /// <summary>
        /// With withStackTrace the whole exception is written, otherwise only its message.
        /// </summary>
        public static void Exception<T>(string message, Exception exception, bool withStackTrace = false)
        {
            var details = exception == null ? "" : withStackTrace ? exception.ToString() : exception.GetType().Name + ": " + exception.Message;
            write(typeof(T).Name, "ERROR", message + " | " + details);
        }

        public static void DidLogin<T>(string userName, string domain)
        {
            write(typeof(T).Name, "INFO", userName + " is logged in to " + domain);
        }

        private static void write(string source, string level, string message)
        {
            try
            {
                lock (Locker)
                {
                    File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}{5}",
                        DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, level, source, message, Environment.NewLine));
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
