// Stand-in for Microsoft SQL Server: one client connection (see TdsListener.cs). It reads TDS
// messages (MS-TDS 2.2) as System.Data.SqlClient sends them and answers each with a token stream:
// PRELOGIN (no encryption), LOGIN7, SQL batch, RPC, transaction manager requests and attention.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        #region Constants

        private const byte PacketSqlBatch = 1;
        private const byte PacketRpc = 3;
        private const byte PacketReply = 4;
        private const byte PacketAttention = 6;
        private const byte PacketTransactionManager = 14;
        private const byte PacketLogin7 = 16;
        private const byte PacketPreLogin = 18;

        private const byte StatusEndOfMessage = 0x01;
        private const byte StatusResetConnection = 0x08;
        private const byte StatusResetConnectionSkipTransaction = 0x10;

        private const ushort DoneMore = 0x01;
        private const ushort DoneError = 0x02;
        private const ushort DoneCount = 0x10;
        private const ushort DoneAttention = 0x20;
        private const ushort CommandSelect = 0xC1;

        private const byte TokenDone = 0xFD;
        private const byte TokenDoneProc = 0xFE;
        private const byte TokenDoneInProc = 0xFF;

        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static readonly Regex ExecuteSqlLiteral = new Regex(@"^\s*EXEC(UTE)?\s+SP_EXECUTESQL\s+N'(?<sql>(?:[^']|'')*)'\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROC(EDURE)?\s+(?<name>[^\s(]+)\s+AS\s+(?<body>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex UseDatabase = new Regex(@"^\s*USE\s+\[?(?<name>[^\]\s;]+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);

        #endregion

        private readonly TdsListener m_Server;
        private readonly TcpClient m_Client;
        private readonly Stream m_Stream;
        private readonly short m_Spid;
        private SqliteConnection m_Database;
        private SqliteTransaction m_Transaction;
        private long m_TransactionNumber;
        private int m_PacketSize = 4096;
        private string m_LoginDatabase = "master";
        private string m_CurrentDatabase = "master";

        public TdsSession(TdsListener Server, TcpClient Client, short Spid)
        {
            m_Server = Server;
            m_Client = Client;
            m_Stream = Client.GetStream();
            m_Spid = Spid;
        }

        public void Run()
        {
            try
            {
                m_Database = new SqliteConnection(m_Server.SqliteConnectionString);
                m_Database.Open();
                using (var pragma = m_Database.CreateCommand())
                {
                    pragma.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=10000;";
                    pragma.ExecuteNonQuery();
                }
                byte type, status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    // Only the open transaction and the current database are reset here, whereas
                    // SQL Server's connection reset also clears other session state, such as
                    // temporary tables and SET options.
                    if ((status & (StatusResetConnection | StatusResetConnectionSkipTransaction)) != 0)
                    {
                        if ((status & StatusResetConnection) != 0)
                        {
                            EndTransaction(false);
                        }
                        m_CurrentDatabase = m_LoginDatabase;
                    }
                    var reply = new TokenWriter();
                    try
                    {
                        switch (type)
                        {
                            case PacketPreLogin:
                                WritePreLoginReply(reply);
                                break;
                            case PacketLogin7:
                                Login(message, reply);
                                break;
                            case PacketSqlBatch:
                                RunBatch(message, reply);
                                break;
                            case PacketRpc:
                                RunRpc(message, reply);
                                break;
                            case PacketTransactionManager:
                                RunTransactionRequest(message, reply);
                                break;
                            case PacketAttention:
                                reply.Done(TokenDone, DoneAttention, 0, 0);
                                break;
                            default:
                                throw new NotSupportedException("Unsupported TDS packet type " + type);
                        }
                    }
                    catch (Exception exception) when (!(exception is IOException))
                    {
                        reply = new TokenWriter();
                        // Every failure other than an I/O error is sent as error number 50000,
                        // whereas SQL Server reports a number specific to each kind of failure.
                        reply.Error(50000, exception.Message);
                        reply.Done(TokenDone, DoneError, 0, 0);
                    }
                    WriteMessage(reply.ToArray());
                    if (type == PacketLogin7)
                    {
                        m_PacketSize = reply.NegotiatedPacketSize;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                EndTransaction(false);
                if (m_Database != null)
                {
                    m_Database.Dispose();
                }
                m_Client.Dispose();
            }
        }

        #region Packets

        /// <summary>Reads the packets of one message; null when the client has gone.</summary>
        private byte[] ReadMessage(out byte Type, out byte Status)
        {
            var payload = new MemoryStream();
            byte[] header = new byte[8];
            Type = 0;
            Status = 0;
            bool first = true;
            while (true)
            {
                if (!ReadExactly(header, 8))
                {
                    return null;
                }
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(body, body.Length))
                {
                    return null;
                }
                if (first)
                {
                    Type = header[0];
                    Status = header[1];
                    first = false;
                }
                payload.Write(body, 0, body.Length);
                if ((header[1] & StatusEndOfMessage) != 0)
                {
                    return payload.ToArray();
                }
            }
        }

        private bool ReadExactly(byte[] Buffer, int Count)
        {
            int read = 0;
            while (read < Count)
            {
                int n = m_Stream.Read(Buffer, read, Count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>Sends a reply message split into packets of the negotiated size.</summary>
        private void WriteMessage(byte[] Payload)
        {
            int chunk = m_PacketSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(chunk, Payload.Length - offset);
                bool last = offset + size >= Payload.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = PacketReply;
                packet[1] = last ? StatusEndOfMessage : (byte)0;
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[4] = (byte)(m_Spid >> 8);
                packet[5] = (byte)m_Spid;
                packet[6] = packetId++;
                Buffer.BlockCopy(Payload, offset, packet, 8, size);
                m_Stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < Payload.Length);
            m_Stream.Flush();
        }

        #endregion

        #region Login

        /// <summary>PRELOGIN reply: version, encryption not supported, instance matched, no MARS.</summary>
        private static void WritePreLoginReply(TokenWriter Reply)
        {
            // The encryption option is always sent as "not supported", so a client that requires
            // encryption cannot connect, unlike SQL Server, which can encrypt the connection.
            byte[][] options =
            {
                new byte[] { 16, 0, 0x03, 0xE8, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0x00 },
            };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                Reply.Byte(tokens[i]);
                Reply.UInt16BigEndian((ushort)offset);
                Reply.UInt16BigEndian((ushort)options[i].Length);
                offset += options[i].Length;
            }
            Reply.Byte(0xFF);
            foreach (byte[] option in options)
            {
                Reply.Bytes(option);
            }
        }

        /// <summary>LOGIN7: any user is accepted; the database and packet size are taken from it.</summary>
        private void Login(byte[] Message, TokenWriter Reply)
        {
            // Any login is accepted: the user name and password are never read or checked, whereas
            // SQL Server rejects bad credentials.
            int requestedSize = BitConverter.ToInt32(Message, 8);
            int databaseOffset = BitConverter.ToUInt16(Message, 68);
            int databaseLength = BitConverter.ToUInt16(Message, 70);
            if (databaseLength > 0)
            {
                m_LoginDatabase = Encoding.Unicode.GetString(Message, databaseOffset, databaseLength * 2);
            }
            m_CurrentDatabase = m_LoginDatabase;
            int packetSize = Math.Max(512, Math.Min(32767, requestedSize == 0 ? 4096 : requestedSize));

            Reply.EnvChange(1, m_CurrentDatabase, "master");
            Reply.EnvChange(7, Collation, new byte[0]);
            Reply.Byte(0xAD);
            var loginAck = new TokenWriter();
            loginAck.Byte(1);
            loginAck.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            loginAck.BVarChar("SQL Server stand-in");
            loginAck.Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
            byte[] loginAckBytes = loginAck.ToArray();
            Reply.UInt16((ushort)loginAckBytes.Length);
            Reply.Bytes(loginAckBytes);
            Reply.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
            Reply.Done(TokenDone, 0, 0, 0);
            Reply.NegotiatedPacketSize = packetSize;
        }

        #endregion

        #region Requests

        /// <summary>SQL batch: ALL_HEADERS, then the text.</summary>
        private void RunBatch(byte[] Message, TokenWriter Reply)
        {
            int start = BitConverter.ToInt32(Message, 0);
            string text = Encoding.Unicode.GetString(Message, start, Message.Length - start);
            m_Server.Record(text);
            RunText(text, new List<SqliteParameter>(), Reply, TokenDone);
        }

        /// <summary>
        /// RPC: sp_executesql (id 10 or by name) runs its statement with the parameters after the
        /// declaration; any other name runs a procedure stored by CREATE PROCEDURE.
        /// </summary>
        private void RunRpc(byte[] Message, TokenWriter Reply)
        {
            var reader = new TdsReader(Message, BitConverter.ToInt32(Message, 0));
            while (reader.Remaining > 0)
            {
                string name;
                ushort nameLength = reader.UInt16();
                if (nameLength == 0xFFFF)
                {
                    ushort procedureId = reader.UInt16();
                    name = procedureId == 10 ? "sp_executesql" : "#" + procedureId;
                }
                else
                {
                    name = reader.Unicode(nameLength);
                }
                reader.UInt16();
                var parameters = new List<SqliteParameter>();
                while (reader.Remaining > 0 && reader.Peek() != 0xFF && reader.Peek() != 0x80)
                {
                    string parameterName = reader.Unicode(reader.Byte());
                    reader.Byte();
                    parameters.Add(new SqliteParameter(parameterName, reader.TypedValue()));
                }
                if (reader.Remaining > 0)
                {
                    reader.Byte();
                }

                if (string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    string statement = Convert.ToString(parameters[0].Value);
                    m_Server.Record(statement);
                    RunText(statement, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), Reply, TokenDoneInProc);
                }
                else
                {
                    m_Server.Record(("EXEC " + name + " " + string.Join(", ", parameters.ConvertAll(Parameter => Parameter.ParameterName))).TrimEnd());
                    string body;
                    if (m_Server.TryGetProcedure(name, out body))
                    {
                        RunText(body, parameters, Reply, TokenDoneInProc);
                    }
                    else
                    {
                        Reply.Error(2812, "Could not find stored procedure '" + name + "'.");
                    }
                }
                // The procedure's return status is always 0, unlike SQL Server, which sends the
                // value the procedure returns.
                Reply.Byte(0x79);
                Reply.Int32(0);
                Reply.Done(TokenDoneProc, reader.Remaining > 0 ? DoneMore : (ushort)0, 0, 0);
            }
        }

        /// <summary>Transaction manager request: begin, commit and rollback map onto SQLite.</summary>
        private void RunTransactionRequest(byte[] Message, TokenWriter Reply)
        {
            var reader = new TdsReader(Message, BitConverter.ToInt32(Message, 0));
            ushort request = reader.UInt16();
            byte[] descriptor = BitConverter.GetBytes(m_TransactionNumber);
            switch (request)
            {
                case 5:
                    m_Server.Record("BEGIN TRANSACTION");
                    if (m_Transaction == null)
                    {
                        m_Transaction = m_Database.BeginTransaction();
                        m_TransactionNumber++;
                    }
                    Reply.EnvChange(8, BitConverter.GetBytes(m_TransactionNumber), new byte[0]);
                    break;
                case 7:
                case 8:
                    m_Server.Record(request == 7 ? "COMMIT TRANSACTION" : "ROLLBACK TRANSACTION");
                    EndTransaction(request == 7);
                    Reply.EnvChange(request == 7 ? (byte)9 : (byte)10, new byte[0], descriptor);
                    break;
                // Only begin, commit and rollback are handled, and any other transaction manager
                // request, such as those for distributed transactions, gives an error here, unlike
                // SQL Server.
                default:
                    Reply.Error(50000, "Transaction manager request " + request + " is not supported.");
                    Reply.Done(TokenDone, DoneError, 0, 0);
                    return;
            }
            Reply.Done(TokenDone, 0, 0, 0);
        }

        private void EndTransaction(bool Commit)
        {
            if (m_Transaction == null)
            {
                return;
            }
            try
            {
                if (Commit)
                {
                    m_Transaction.Commit();
                }
                else
                {
                    m_Transaction.Rollback();
                }
            }
            finally
            {
                m_Transaction.Dispose();
                m_Transaction = null;
            }
        }

        #endregion

        #region Statements

        /// <summary>
        /// Runs a text: USE, CREATE PROCEDURE and EXEC SP_EXECUTESQL N'literal' are handled here,
        /// everything else goes to SQLite. Each result set is sent as COLMETADATA, ROW and DONE.
        /// </summary>
        private void RunText(string Text, List<SqliteParameter> Parameters, TokenWriter Reply, byte FinalDone)
        {
            Match match = UseDatabase.Match(Text);
            if (match.Success)
            {
                string old = m_CurrentDatabase;
                // Any name is accepted without checking that such a database exists, and every
                // name works on the same SQLite file, whereas SQL Server raises an error for an
                // unknown database.
                m_CurrentDatabase = match.Groups["name"].Value;
                Reply.EnvChange(1, m_CurrentDatabase, old);
                Reply.Done(FinalDone, 0, 0, 0);
                return;
            }
            match = CreateProcedure.Match(Text);
            if (match.Success)
            {
                // The body is kept as text shared by all connections, and a repeated name silently
                // replaces the earlier body, whereas SQL Server stores the procedure in the
                // current database and refuses a name already in use.
                m_Server.StoreProcedure(match.Groups["name"].Value, match.Groups["body"].Value);
                Reply.Done(FinalDone, 0, 0, 0);
                return;
            }
            match = ExecuteSqlLiteral.Match(Text);
            if (match.Success)
            {
                Text = match.Groups["sql"].Value.Replace("''", "'");
            }
            ushort more = FinalDone == TokenDoneInProc ? DoneMore : (ushort)0;

            try
            {
                using (SqliteCommand command = m_Database.CreateCommand())
                {
                    command.CommandText = Text;
                    command.Transaction = m_Transaction;
                    command.Parameters.AddRange(Parameters);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                            {
                                WriteResultSet(reader, Reply, FinalDone == TokenDone ? TokenDone : TokenDoneInProc);
                            }
                        }
                        while (reader.NextResult());
                        if (reader.RecordsAffected >= 0)
                        {
                            Reply.Done(FinalDone, (ushort)(more | DoneCount), 0, reader.RecordsAffected);
                        }
                        else
                        {
                            Reply.Done(FinalDone, more, 0, 0);
                        }
                    }
                }
            }
            catch (SqliteException exception)
            {
                // The SQLite error code is sent as the error number, so numbers differ from those
                // SQL Server gives for the same failure, such as a duplicate key.
                Reply.Error(exception.SqliteErrorCode, exception.Message);
                Reply.Done(FinalDone, (ushort)(more | DoneError), 0, 0);
            }
        }

        /// <summary>
        /// Column types follow the values: whole numbers as INT when all fit in 32 bits, else
        /// BIGINT; reals as FLOAT; text as NVARCHAR(MAX); blobs as VARBINARY(MAX).
        /// </summary>
        private static void WriteResultSet(SqliteDataReader Reader, TokenWriter Reply, byte DoneToken)
        {
            var rows = new List<object[]>();
            while (Reader.Read())
            {
                object[] row = new object[Reader.FieldCount];
                Reader.GetValues(row);
                rows.Add(row);
            }
            var kinds = new ColumnKind[Reader.FieldCount];
            for (int i = 0; i < kinds.Length; i++)
            {
                kinds[i] = KindOf(rows, i);
            }

            Reply.Byte(0x81);
            Reply.UInt16((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                // Every column is sent with user type 0 and flagged nullable, whatever its
                // definition, unlike SQL Server, which reports each column's declared nullability.
                Reply.Int32(0);
                Reply.UInt16(0x0001);
                switch (kinds[i])
                {
                    case ColumnKind.Int:
                        Reply.Bytes(new byte[] { 0x26, 4 });
                        break;
                    case ColumnKind.BigInt:
                        Reply.Bytes(new byte[] { 0x26, 8 });
                        break;
                    case ColumnKind.Float:
                        Reply.Bytes(new byte[] { 0x6D, 8 });
                        break;
                    case ColumnKind.Binary:
                        Reply.Byte(0xA5);
                        Reply.UInt16(0xFFFF);
                        break;
                    default:
                        Reply.Byte(0xE7);
                        Reply.UInt16(0xFFFF);
                        Reply.Bytes(Collation);
                        break;
                }
                string name = Reader.GetName(i);
                Reply.BVarChar(name.Length > 255 ? name.Substring(0, 255) : name);
            }

            foreach (object[] row in rows)
            {
                Reply.Byte(0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    object value = row[i];
                    bool isNull = value == null || value is DBNull;
                    switch (kinds[i])
                    {
                        case ColumnKind.Int:
                            Reply.Byte(isNull ? (byte)0 : (byte)4);
                            if (!isNull) Reply.Int32(Convert.ToInt32(value));
                            break;
                        case ColumnKind.BigInt:
                            Reply.Byte(isNull ? (byte)0 : (byte)8);
                            if (!isNull) Reply.Bytes(BitConverter.GetBytes(Convert.ToInt64(value)));
                            break;
                        case ColumnKind.Float:
                            Reply.Byte(isNull ? (byte)0 : (byte)8);
                            if (!isNull) Reply.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                            break;
                        case ColumnKind.Binary:
                            Reply.PartiallyLengthPrefixed(isNull ? null : (byte[])value);
                            break;
                        default:
                            Reply.PartiallyLengthPrefixed(isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                            break;
                    }
                }
            }
            Reply.Done(DoneToken, DoneMore | DoneCount, CommandSelect, rows.Count);
        }

        private enum ColumnKind { Int, BigInt, Float, Text, Binary }

        private static ColumnKind KindOf(List<object[]> Rows, int Column)
        {
            bool any = false, allWhole = true, allNumber = true, allBlob = true, fitsInt = true;
            foreach (object[] row in Rows)
            {
                object value = row[Column];
                if (value == null || value is DBNull)
                {
                    continue;
                }
                any = true;
                allWhole &= value is long;
                allNumber &= value is long || value is double;
                allBlob &= value is byte[];
                fitsInt &= !(value is long) || ((long)value >= int.MinValue && (long)value <= int.MaxValue);
            }
            // Types here come from the values returned rather than from the column definitions
            // that SQL Server reports, so a column that is empty or all null goes out as
            // NVARCHAR(MAX), and one column can get different types in different queries.
            if (!any)
            {
                return ColumnKind.Text;
            }
            if (allWhole)
            {
                return fitsInt ? ColumnKind.Int : ColumnKind.BigInt;
            }
            if (allNumber)
            {
                return ColumnKind.Float;
            }
            return allBlob ? ColumnKind.Binary : ColumnKind.Text;
        }

        #endregion
    }
}
