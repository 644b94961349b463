// Stand-in for Microsoft SQL Server: not SQL Server, only a plain replacement that lets this
// project's code run where SQL Server can't be had. It speaks TDS (MS-TDS) as
// System.Data.SqlClient does, on 127.0.0.1 only, and runs the statements it receives on one
// SQLite database shared by all connections, as SQLite understands them. Beyond SQLite it knows
// only: EXEC[UTE] SP_EXECUTESQL N'...' with a literal, CREATE PROCEDURE [DBO].[name] AS body
// (a later call of that name runs the body), and USE name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts TDS connections on 127.0.0.1 and serves each on its own session.
    /// </summary>
    public sealed class TdsListener : IDisposable
    {
        public const int DefaultPort = 14333;

        private readonly TcpListener m_Listener;
        private readonly List<string> m_Received = new List<string>();
        private readonly ConcurrentDictionary<string, string> m_Procedures = new ConcurrentDictionary<string, string>();

        /// <summary>Raised with the text of every batch and call received.</summary>
        public event Action<string> Received;

        /// <param name="Port">port on 127.0.0.1; 0 takes a free one</param>
        /// <param name="DatabaseFile">the SQLite file every connection works on</param>
        public TdsListener(int Port, string DatabaseFile)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, Port);
            SqliteConnectionString = "Data Source=" + DatabaseFile + ";Pooling=False";
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        internal string SqliteConnectionString { get; private set; }

        /// <summary>The text of every batch and call received so far, oldest first.</summary>
        public IList<string> ReceivedStatements
        {
            get { lock (m_Received) { return m_Received.ToArray(); } }
        }

        public void Start()
        {
            m_Listener.Start();
            Task.Run(AcceptClients);
        }

        private async Task AcceptClients()
        {
            short spid = 51;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await m_Listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var session = new TdsSession(this, client, spid++);
                _ = Task.Factory.StartNew(session.Run, TaskCreationOptions.LongRunning);
            }
        }

        internal void Record(string Text)
        {
            lock (m_Received)
            {
                m_Received.Add(Text);
            }
            Received?.Invoke(Text);
        }

        internal void StoreProcedure(string Name, string Body)
        {
            m_Procedures[ProcedureKey(Name)] = Body;
        }

        internal bool TryGetProcedure(string Name, out string Body)
        {
            return m_Procedures.TryGetValue(ProcedureKey(Name), out Body);
        }

        /// <summary>[DBO].[Name], dbo.Name and Name all name one procedure.</summary>
        private static string ProcedureKey(string Name)
        {
            string[] parts = Name.Split('.');
            return parts[parts.Length - 1].Trim().Trim('[', ']').ToUpperInvariant();
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }
    }
}
