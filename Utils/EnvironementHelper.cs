using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Utils
{
    public static class EnvironementHelper
    {
        /// <summary>
        /// True when the file can be opened for exclusive writing, i.e. no other process still
        /// holds it.
        /// </summary>
        public static bool CheckFileAccess(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The build configuration the add-in was compiled in, lower case, e.g. "release".
        /// </summary>
        public static string GetBranch()
        {
            var configuration = typeof(EnvironementHelper).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>();
            return configuration == null ? "release" : configuration.Configuration.ToLowerInvariant();
        }

        public static bool IsExeInDebugMode()
        {
            var debuggable = typeof(EnvironementHelper).Assembly.GetCustomAttribute<DebuggableAttribute>();
            return debuggable != null && debuggable.IsJITTrackingEnabled;
        }
    }
}
