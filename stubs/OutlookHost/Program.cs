// Stand-in for the Outlook host: the program's entry. It builds the mailbox and the task pane
// collection, then shows the main window, which loads the add-in.
using System;
using Microsoft.Office.Tools;
using WinForms = System.Windows.Forms;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    internal static class Program
    {
        /// <summary>
        /// Arguments: --account &lt;address&gt; (default user@example.com).
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            string account = "user@example.com";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--account" && i + 1 < args.Length)
                {
                    account = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: OutlookHost.exe [--account <address>]");
                    return 2;
                }
            }

            WinForms.Application.EnableVisualStyles();
            WinForms.Application.SetUnhandledExceptionMode(WinForms.UnhandledExceptionMode.CatchException);
            WinForms.Application.ThreadException += (sender, e) => Log.Error("unhandled exception in the window", e.Exception);

            var application = new OutlookApplication(account);
            var taskPanes = new CustomTaskPaneCollection();
            WinForms.Application.Run(new MainForm(application, taskPanes, new AddInLoader()));
            return 0;
        }
    }

    internal static class Log
    {
        internal static void Info(string message)
        {
            Console.WriteLine("[OutlookHost] " + message);
        }

        internal static void Error(string message, Exception exception)
        {
            Console.WriteLine("[OutlookHost] " + message + ": " + exception);
        }
    }
}
