// Stand-in for the Outlook host: loads the add-in the way Outlook does, by reflection, starts it,
// and shuts it down when Outlook closes.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Office.Tools;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    internal sealed class AddInLoader
    {
        private const string AssemblyFile = "ElveRen.dll";
        private const string TypeName = "ElveRen.ThisAddIn";

        private OutlookApplication _application;
        private object _addIn;

        /// <summary>
        /// Creates ElveRen.ThisAddIn(Application, CustomTaskPaneCollection) and calls its Startup()
        /// (which may return a Task); returns the line for the status bar. Never throws: the
        /// add-in's exceptions are logged.
        /// </summary>
        internal string Start(OutlookApplication application, CustomTaskPaneCollection taskPanes)
        {
            _application = application;
            // The add-in is found only as a file beside the host, whereas Outlook finds its
            // add-ins through their registration in the registry.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AssemblyFile);
            if (!File.Exists(path))
                return notFound(AssemblyFile + " is not beside the host");

            try
            {
                var assembly = Assembly.LoadFrom(path);
                var type = assembly.GetType(TypeName);
                if (type == null)
                    return notFound(TypeName + " does not exist in " + AssemblyFile);

                var constructor = type.GetConstructor(new[] { typeof(OutlookApplication), typeof(CustomTaskPaneCollection) });
                if (constructor == null)
                    return notFound(TypeName + " has no constructor (Application, CustomTaskPaneCollection)");

                var startup = type.GetMethod("Startup", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (startup == null)
                    return notFound(TypeName + " has no public Startup()");

                _addIn = constructor.Invoke(new object[] { application, taskPanes });
                var started = startup.Invoke(_addIn, null) as Task;
                if (started != null)
                {
                    // An async Startup goes on after its first await; its failure is only logged.
                    started.ContinueWith(x => Log.Error("add-in failed to start", x.Exception.GetBaseException()),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
                Log.Info("add-in started");
                return "Add-in ElveRen started";
            }
            catch (Exception ex)
            {
                var cause = unwrap(ex);
                Log.Error("add-in failed to start", cause);
                return "Add-in failed to start: " + cause.Message;
            }
        }

        /// <summary>
        /// Outlook is closing: Quit is raised, then the add-in's Shutdown() is called.
        /// </summary>
        internal void Shutdown()
        {
            if (_application == null)
                return;
            try
            {
                _application.RaiseQuit();
            }
            catch (Exception ex)
            {
                Log.Error("add-in failed on Quit", unwrap(ex));
            }

            // Outlook by default does not call an add-in's shutdown code when it closes, so work
            // done only here may not happen under Outlook; the Quit event raised above is raised
            // by Outlook too.
            if (_addIn != null)
            {
                try
                {
                    var shutdown = _addIn.GetType().GetMethod("Shutdown", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                    if (shutdown != null)
                        shutdown.Invoke(_addIn, null);
                    else
                        Log.Info(TypeName + " has no public Shutdown()");
                }
                catch (Exception ex)
                {
                    Log.Error("add-in failed to shut down", unwrap(ex));
                }
            }
            _application = null;
            _addIn = null;
        }

        private static string notFound(string reason)
        {
            Log.Info("add-in not found: " + reason);
            return "Add-in not found: " + reason;
        }

        private static Exception unwrap(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            return ex;
        }
    }
}
