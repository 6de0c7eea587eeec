// Stand-in for SQL Server, for the SQL settings providers of part 003: a small TDS server on
// 127.0.0.1 that hands the SQL it receives, with its parameters, to SQLite (Mono.Data.Sqlite).
// It speaks only what those providers send through System.Data.SqlClient: PRELOGIN (encryption not
// supported), LOGIN7, SQL batches, RPC sp_executesql with NVARCHAR/INT/NULL parameters, and the
// bulk load of SqlBulkCopy (its metadata query, "insert bulk", the BULK LOAD packet); it
// acknowledges ATTENTION (cancel). Failures go back as ERROR tokens.
// Run: mono TdsServer.exe <port> <sqlite file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace TdsServer
{
    public sealed class Server : IDisposable
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const string CollationName = "Latin1_General_CI_AS";
        private readonly TcpListener _listener;
        private readonly string _connectionString;
        private readonly object _dbLock = new object();

        /// <summary>The table named by the last "insert bulk" of the connection served on this thread.</summary>
        [ThreadStatic]
        private static string _bulkTable;

        public int Port { get; private set; }

        public Server(int i_Port, string i_DatabaseFile)
        {
            _connectionString = "Data Source=" + i_DatabaseFile;
            _listener = new TcpListener(IPAddress.Loopback, i_Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static int Main(string[] args)
        {
            using (var server = new Server(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("TDS stand-in listening on 127.0.0.1:" + server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient i_Client)
        {
            using (i_Client)
            using (var db = new SqliteConnection(_connectionString))
            {
                db.Open();
                var stream = i_Client.GetStream();
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply);
                    try
                    {
                        switch (type)
                        {
                            case 0x12: PreLogin(w); break;
                            case 0x10: Login(w); break;
                            case 0x01: Batch(w, db, Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message))); break;
                            case 0x03: Rpc(w, db, message); break;
                            case 0x07: BulkLoad(w, db, message); break;
                            case 0x06: Done(w, 0xFD, 0x20, 0); break;
                            default: Done(w, 0xFD, 0, 0); break;
                        }
                    }
                    catch (Exception e)
                    {
                        reply.SetLength(0);
                        Error(w, e.Message);
                        Done(w, 0xFD, 0x02, 0);
                    }
                    WriteMessage(stream, 0x04, reply.ToArray());
                }
            }
        }

        private static byte[] ReadMessage(Stream i_Stream, out byte o_Type)
        {
            var message = new MemoryStream();
            o_Type = 0;
            while (true)
            {
                var header = ReadExactly(i_Stream, 8);
                if (header == null)
                    return null;
                o_Type = header[0];
                var length = (header[2] << 8) | header[3];
                var body = ReadExactly(i_Stream, length - 8);
                if (body == null)
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static byte[] ReadExactly(Stream i_Stream, int i_Count)
        {
            var buffer = new byte[i_Count];
            for (var read = 0; read < i_Count;)
            {
                var n = i_Stream.Read(buffer, read, i_Count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        private static void WriteMessage(Stream i_Stream, byte i_Type, byte[] i_Payload)
        {
            const int max = 4096 - 8;
            byte id = 1;
            for (var offset = 0; offset == 0 || offset < i_Payload.Length; offset += max)
            {
                var size = Math.Min(max, i_Payload.Length - offset);
                var last = offset + size >= i_Payload.Length;
                var header = new byte[] { i_Type, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, id++, 0 };
                i_Stream.Write(header, 0, 8);
                i_Stream.Write(i_Payload, offset, size);
            }
            i_Stream.Flush();
        }

        private static int HeadersLength(byte[] i_Message)
        {
            return BitConverter.ToInt32(i_Message, 0);
        }

        private static void PreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator.
            var data = new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            var options = new[] { new[] { 0, 6 }, new[] { 6, 1 }, new[] { 7, 1 }, new[] { 8, 4 }, new[] { 12, 1 } };
            var start = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write(BigEndian(start + options[i][0]));
                w.Write(BigEndian(options[i][1]));
            }
            w.Write((byte)0xFF);
            w.Write(data);
        }

        private static byte[] BigEndian(int i_Value)
        {
            return new[] { (byte)(i_Value >> 8), (byte)i_Value };
        }

        /// <summary>
        /// Any login is accepted without reading the login packet, so user name and password are
        /// never checked and the session always reports master as its database. SQL Server checks
        /// the credentials, refusing a wrong password, and switches to the database that was asked
        /// for.
        /// </summary>
        private static void Login(BinaryWriter w)
        {
            EnvChange(w, 1, Text("master"), Text("master"));
            EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            EnvChange(w, 4, Text("4096"), Text("4096"));
            var program = Text("TdsStandIn");
            w.Write((byte)0xAD);
            w.Write((short)(1 + 4 + program.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(program);
            w.Write(new byte[] { 15, 0, 0, 0 });
            Done(w, 0xFD, 0, 0);
        }

        private static byte[] Text(string i_Value)
        {
            return new[] { (byte)i_Value.Length }.Concat(Encoding.Unicode.GetBytes(i_Value)).ToArray();
        }

        private static void EnvChange(BinaryWriter w, byte i_Type, byte[] i_New, byte[] i_Old)
        {
            w.Write((byte)0xE3);
            w.Write((short)(1 + i_New.Length + i_Old.Length));
            w.Write(i_Type);
            w.Write(i_New);
            w.Write(i_Old);
        }

        private static void Done(BinaryWriter w, byte i_Token, short i_Status, long i_Count)
        {
            w.Write(i_Token);
            w.Write(i_Status);
            w.Write((short)0xC1);
            w.Write(i_Count);
        }

        /// <summary>
        /// Every failure goes back with the same fixed number, state and class fields, whatever
        /// went wrong. SQL Server sends values that belong to the particular error.
        /// </summary>
        private static void Error(BinaryWriter w, string i_Message)
        {
            var server = Text("TdsStandIn");
            var body = new MemoryStream();
            var b = new BinaryWriter(body);
            b.Write(50000);
            b.Write((byte)1);
            b.Write((byte)16);
            b.Write((short)i_Message.Length);
            b.Write(Encoding.Unicode.GetBytes(i_Message));
            b.Write(server);
            b.Write((byte)0);
            b.Write(1);
            w.Write((byte)0xAA);
            w.Write((short)body.Length);
            w.Write(body.ToArray());
        }

        private void Batch(BinaryWriter w, SqliteConnection i_Db, string i_Sql)
        {
            var bulkQuery = Regex.Match(i_Sql, @"select @@trancount; SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF;?.*sp_tablecollations_\d+ N'(.+?)'", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (bulkQuery.Success)
            {
                BulkMetaData(w, i_Db, bulkQuery.Groups[1].Value.Trim());
                return;
            }
            var insertBulk = Regex.Match(i_Sql, @"^\s*insert\s+bulk\s+(\S+)", RegexOptions.IgnoreCase);
            if (insertBulk.Success)
            {
                _bulkTable = insertBulk.Groups[1].Value;
                Done(w, 0xFD, 0, 0);
                return;
            }
            Execute(w, i_Db, i_Sql, new Dictionary<string, object>(), 0xFD);
        }

        private void Execute(BinaryWriter w, SqliteConnection i_Db, string i_Sql, Dictionary<string, object> i_Parameters, byte i_DoneToken)
        {
            // Statements of all connections run one at a time under this single lock, whereas SQL
            // Server runs its sessions concurrently.
            lock (_dbLock)
            using (var command = new SqliteCommand(i_Sql, i_Db))
            {
                foreach (var parameter in i_Parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        Done(w, i_DoneToken, 0x10, Math.Max(reader.RecordsAffected, 0));
                        return;
                    }
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    // Column types are guessed: a column counts as an integer when SQLite's
                    // declared type contains INT or its first row holds a long. Any other column
                    // is described as text, and its values are sent as strings made by
                    // Convert.ToString. Integers always go out as four bytes. SQL Server describes
                    // each column by its real type and sends typed values.
                    var columns = Enumerable.Range(0, reader.FieldCount).Select(i => new Column
                    {
                        Name = reader.GetName(i),
                        IsInt = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT") || (rows.Count > 0 && rows[0][i] is long)
                    }).ToList();
                    ColumnMetaData(w, columns);
                    foreach (var row in rows)
                        Row(w, columns, row);
                    Done(w, i_DoneToken, 0x10, rows.Count);
                }
            }
        }

        private class Column
        {
            public string Name;
            public bool IsInt;
            public bool IsBinary;
        }

        private static void ColumnMetaData(BinaryWriter w, List<Column> i_Columns)
        {
            w.Write((byte)0x81);
            w.Write((short)i_Columns.Count);
            foreach (var column in i_Columns)
            {
                w.Write(0);
                w.Write((short)0x09);
                if (column.IsInt)
                {
                    w.Write((byte)0x26);
                    w.Write((byte)4);
                }
                else if (column.IsBinary)
                {
                    w.Write((byte)0xA5);
                    w.Write((short)8000);
                }
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((short)8000);
                    w.Write(Collation);
                }
                w.Write(Text(column.Name));
            }
        }

        private static void Row(BinaryWriter w, List<Column> i_Columns, object[] i_Values)
        {
            w.Write((byte)0xD1);
            for (var i = 0; i < i_Columns.Count; i++)
            {
                var value = i_Values[i];
                if (i_Columns[i].IsInt)
                {
                    if (value == null || value is DBNull)
                        w.Write((byte)0);
                    else
                    {
                        w.Write((byte)4);
                        w.Write(Convert.ToInt32(value));
                    }
                }
                else if (value == null || value is DBNull)
                    w.Write((short)-1);
                else
                {
                    var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value));
                    w.Write((short)bytes.Length);
                    w.Write(bytes);
                }
            }
        }

        /// <summary>
        /// Answers SqlBulkCopy's first query: @@trancount, the table's columns (no rows) and
        /// the collation of each column, all read from the table's schema.
        /// </summary>
        private void BulkMetaData(BinaryWriter w, SqliteConnection i_Db, string i_Table)
        {
            var names = new List<string>();
            lock (_dbLock)
            using (var command = new SqliteCommand("PRAGMA table_info(" + i_Table.Trim('[', ']') + ")", i_Db))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    names.Add(reader.GetString(1));
            if (names.Count == 0)
                throw new InvalidOperationException("Invalid object name '" + i_Table + "'.");

            var tranCount = new List<Column> { new Column { Name = "", IsInt = true } };
            ColumnMetaData(w, tranCount);
            Row(w, tranCount, new object[] { 0 });
            Done(w, 0xFD, 0x11, 1);

            ColumnMetaData(w, names.Select(n => new Column { Name = n }).ToList());
            Done(w, 0xFD, 0x01, 0);

            // Every column gets the same fixed collation, and the column names come from SQLite's
            // table_info, whereas SQL Server reports each column's own collation.
            var collations = new List<Column>
            {
                new Column { Name = "colid", IsInt = true }, new Column { Name = "name" },
                new Column { Name = "tds_collation", IsBinary = true }, new Column { Name = "collation_name" }
            };
            ColumnMetaData(w, collations);
            for (var i = 0; i < names.Count; i++)
                Row(w, collations, new object[] { i + 1, names[i], Collation, CollationName });
            Done(w, 0xFF, 0x10, names.Count);
            w.Write((byte)0x79);
            w.Write(0);
            Done(w, 0xFE, 0, 0);
        }

        /// <summary>
        /// RPC sp_executesql: the statement, the parameter declarations, then the values.
        /// </summary>
        private void Rpc(BinaryWriter w, SqliteConnection i_Db, byte[] i_Message)
        {
            var r = new BinaryReader(new MemoryStream(i_Message, HeadersLength(i_Message), i_Message.Length - HeadersLength(i_Message)));
            var nameLength = r.ReadUInt16();
            // Only sp_executesql is run, whether it is named or given by its number. SQL Server
            // runs any stored procedure called through RPC.
            if (nameLength == 0xFFFF)
            {
                if (r.ReadUInt16() != 10)
                    throw new NotSupportedException("Only sp_executesql is supported.");
            }
            else if (!string.Equals(Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2)), "sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only sp_executesql is supported.");
            r.ReadUInt16();

            var values = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
            }
            var parameters = values.Skip(2).ToDictionary(p => p.Key, p => p.Value);
            Execute(w, i_Db, (string)values[0].Value, parameters, 0xFF);
            w.Write((byte)0x79);
            w.Write(0);
            Done(w, 0xFE, 0, 0);
        }

        private static object ReadValue(BinaryReader r)
        {
            var type = r.ReadByte();
            // Only integer and character parameters are read; any other parameter type is refused,
            // though SQL Server accepts it.
            switch (type)
            {
                case 0x26:
                    r.ReadByte();
                    var size = r.ReadByte();
                    return size == 0 ? null : size == 8 ? r.ReadInt64() : size == 4 ? r.ReadInt32() : size == 2 ? r.ReadInt16() : (object)r.ReadByte();
                case 0xE7:
                case 0xA7:
                    var maxLength = r.ReadUInt16();
                    r.ReadBytes(5);
                    var encoding = type == 0xE7 ? Encoding.Unicode : Encoding.Default;
                    if (maxLength != 0xFFFF)
                    {
                        var length = r.ReadUInt16();
                        return length == 0xFFFF ? null : encoding.GetString(r.ReadBytes(length));
                    }
                    if (r.ReadUInt64() == ulong.MaxValue)
                        return null;
                    var text = new MemoryStream();
                    for (var chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
                        text.Write(r.ReadBytes(chunk), 0, chunk);
                    return encoding.GetString(text.ToArray());
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        /// <summary>
        /// The BULK LOAD packet: column metadata, then one ROW token per row, each inserted into
        /// the table named by the preceding "insert bulk".
        /// </summary>
        private void BulkLoad(BinaryWriter w, SqliteConnection i_Db, byte[] i_Message)
        {
            var r = new BinaryReader(new MemoryStream(i_Message));
            if (r.ReadByte() != 0x81)
                throw new InvalidDataException("BULK LOAD must start with column metadata.");
            var types = new List<byte>();
            var names = new List<string>();
            for (int i = 0, count = r.ReadUInt16(); i < count; i++)
            {
                r.ReadBytes(6);
                var type = r.ReadByte();
                // Bulk load accepts only character columns, whereas SQL Server bulk-loads columns
                // of other types too.
                if (type != 0xE7 && type != 0xA7)
                    throw new NotSupportedException("Column type 0x" + type.ToString("X2") + " is not supported.");
                r.ReadBytes(7);
                types.Add(type);
                names.Add(Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)));
            }

            var rows = 0;
            var sql = "INSERT INTO " + _bulkTable + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
            lock (_dbLock)
            using (var transaction = i_Db.BeginTransaction())
            {
                while (r.ReadByte() == 0xD1)
                {
                    using (var command = new SqliteCommand(sql, i_Db, transaction))
                    {
                        for (var i = 0; i < types.Count; i++)
                        {
                            var length = r.ReadUInt16();
                            object value = length == 0xFFFF ? null : (types[i] == 0xE7 ? Encoding.Unicode : Encoding.Default).GetString(r.ReadBytes(length));
                            command.Parameters.AddWithValue("@p" + i, value ?? DBNull.Value);
                        }
                        command.ExecuteNonQuery();
                    }
                    rows++;
                }
                transaction.Commit();
            }
            Done(w, 0xFD, 0x10, rows);
        }
    }
}
