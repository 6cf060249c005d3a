using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace CrmStandIn
{
    public static class Program
    {
        /// <summary>
        /// CrmStandIn.exe --port 8080 --user alice:secret [--user bob:pw:Contacts,Calls ...]
        /// Runs until Enter or Ctrl+C (when stdin is not interactive, until killed).
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 8080;
            var users = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (arg == "--port" && value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
                {
                    i++;
                }
                else if (arg == "--user" && value != null)
                {
                    users.Add(value);
                    i++;
                }
                else
                {
                    Console.Error.WriteLine("usage: CrmStandIn --port <port> --user name:password[:Module,Module,...] [--user ...]");
                    return 2;
                }
            }

            var stop = new ManualResetEvent(false);
            using (var server = new CrmServer(port, users))
            {
                server.Start();
                Console.WriteLine("CRM stand-in listening on " + server.Url);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                if (!Console.IsInputRedirected)
                {
                    var reader = new Thread(() =>
                    {
                        Console.ReadLine();
                        stop.Set();
                    }) { IsBackground = true };
                    reader.Start();
                }
                stop.WaitOne();
                server.Stop();
            }
            return 0;
        }
    }
}
