// Stand-in for Microsoft SQL Server, run as a program: not SQL Server, only what lets this project's
// code run here. It listens on 127.0.0.1 and prints every batch and call it receives.
//   dotnet run --project stubs/SqlServerStandIn -- [port] [database file]
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] Args)
        {
            int port = Args.Length > 0 ? int.Parse(Args[0]) : TdsListener.DefaultPort;
            string databaseFile = Args.Length > 1 ? Args[1] : Path.Combine(Path.GetTempPath(), "SqlServerStandIn.db");

            using (var listener = new TdsListener(port, databaseFile))
            {
                listener.Received += Text => Console.WriteLine("<< " + Text);
                listener.Start();
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + listener.Port + " (database file " + databaseFile + "); Ctrl+C stops it.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (Sender, E) => { E.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
