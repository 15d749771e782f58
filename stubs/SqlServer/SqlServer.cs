// Stand-in for SQL Server, which can't be had on these machines: a console program that listens on 127.0.0.1 at
// the port given on its command line and speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses
// (PRELOGIN without encryption, LOGIN7, RPC requests). It keeps the SystemLog rows in memory and runs the four
// stored procedures that Garlebex.Share's SqlSystemLogProvider calls; any other request gets a TDS error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    public class SystemLogRow
    {
        public int ID;
        public string Source, MachineName, Category, Content;
        public int Type;
        public DateTime Time;
    }

    public static class Program
    {
        static readonly List<SystemLogRow> rows = new List<SystemLogRow>();
        static readonly DateTime baseDate = new DateTime(1900, 1, 1);
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        static int nextID = 1;

        /// <summary>
        /// Rows live only in this process's memory, so a restart empties the table and IDs begin
        /// again at 1, unlike SQL Server, which keeps committed rows on disk.
        /// </summary>
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        if (type == 0x12)
                            Send(stream, PreLoginResponse());
                        else if (type == 0x10)
                            Send(stream, LoginResponse());
                        else if (type == 0x03)
                            Send(stream, Rpc(message));
                        else
                            Send(stream, Error("Only stored procedure calls are served."));
                    }
                }
                catch (IOException) { }
            }
        }

        #region packets
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                var payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Sends a tabular result in packets of at most 4096 bytes.
        /// </summary>
        static void Send(Stream stream, byte[] payload)
        {
            const int size = 4096 - 8;
            byte packetID = 1;
            for (int offset = 0; offset == 0 || offset < payload.Length; offset += size)
            {
                int length = Math.Min(size, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                // The SPID bytes stay 0 on every connection, while SQL Server puts the session's
                // ID there.
                packet[6] = packetID++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
            }
        }

        static byte[] PreLoginResponse()
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), each at its offset after the list.
            return new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                                14, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 };
        }

        static byte[] LoginResponse()
        {
            var tokens = new Tokens();
            // The LOGIN7 message is never read, so any login succeeds and the database is always
            // reported as Log, whereas SQL Server checks the credentials and uses the database the
            // login names.
            tokens.EnvChange(1, Encoding.Unicode.GetBytes("Log"));
            tokens.EnvChange(7, collation);
            tokens.EnvChange(4, Encoding.Unicode.GetBytes("4096"));
            var ack = new Tokens();
            ack.Write((byte)1);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Write(new byte[] { 14, 0, 0, 0 });
            tokens.Token(0xAD, ack);
            tokens.Done(0xFD, 0, 0);
            return tokens.ToArray();
        }

        static byte[] Error(string text)
        {
            var tokens = new Tokens();
            var error = new Tokens();
            // Every error goes out as number 50000 with state 1 and severity 16, including the
            // missing-procedure case that SQL Server reports as error 2812.
            error.Write(50000);
            error.Write((byte)1);
            error.Write((byte)16);
            error.Write((ushort)text.Length);
            error.Write(Encoding.Unicode.GetBytes(text));
            error.BVarChar("SqlServer");
            error.BVarChar("");
            error.Write(1);
            tokens.Token(0xAA, error);
            tokens.Done(0xFD, 0x0002, 0);
            return tokens.ToArray();
        }
        #endregion

        #region stored procedures
        static byte[] Rpc(byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            reader.BaseStream.Position = reader.ReadUInt32();   // skips ALL_HEADERS
            ushort nameLength = reader.ReadUInt16();
            if (nameLength == 0xFFFF)
                return Error("Procedure " + reader.ReadUInt16() + " is not served.");
            string procedure = Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            reader.ReadUInt16();
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var outputs = new List<string>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                outputs.Add((reader.ReadByte() & 0x01) != 0 ? name : null);
                parameters[name] = ReadValue(reader);
            }

            var tokens = new Tokens();
            var returned = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            lock (rows)
            {
                switch (procedure.ToLowerInvariant())
                {
                    case "systemlog_insert":
                        var row = new SystemLogRow
                        {
                            ID = nextID++,
                            Category = (string)parameters["@Category"],
                            Content = (string)parameters["@Content"],
                            MachineName = (string)parameters["@MachineName"],
                            Source = (string)parameters["@Source"],
                            Time = (DateTime)parameters["@Time"],
                            Type = Convert.ToInt32(parameters["@Type"])
                        };
                        rows.Add(row);
                        returned["@ID"] = row.ID;
                        break;
                    case "systemlog_getsystemloglist":
                        var matching = InRange(parameters).OrderByDescending(r => r.Time).ThenByDescending(r => r.ID).ToList();
                        int pageSize = (int)parameters["@PageSize"];
                        var page = matching.Skip(((int)parameters["@PageIndex"] - 1) * pageSize).Take(pageSize);
                        tokens.ColumnMetadata();
                        int count = 0;
                        foreach (var r in page)
                        {
                            tokens.Row(r);
                            count++;
                        }
                        tokens.Done(0xFF, 0x0010, count);
                        returned["@RowCount"] = matching.Count;
                        returned["@PageCount"] = (matching.Count + pageSize - 1) / pageSize;
                        break;
                    case "systemlog_deleteoldsystemlog":
                        int deleted = rows.RemoveAll(r => r.Time < (DateTime)parameters["@CutoffDate"]);
                        tokens.Done(0xFF, 0x0010, deleted);
                        break;
                    case "systemlog_getexistlogdates":
                        var days = InRange(parameters).Select(r => r.Time.Date).Distinct().OrderBy(d => d).ToList();
                        tokens.DayColumnMetadata();
                        foreach (var day in days)
                        {
                            tokens.Write((byte)0xD1);
                            tokens.IntN(day.Day);
                        }
                        tokens.Done(0xFF, 0x0010, days.Count);
                        break;
                    default:
                        return Error("Could not find stored procedure '" + procedure + "'.");
                }
            }
            tokens.Write((byte)0x79);
            tokens.Write(0);
            for (int ordinal = 0; ordinal < outputs.Count; ordinal++)
            {
                int value;
                if (outputs[ordinal] != null)
                    tokens.ReturnValue(ordinal, outputs[ordinal], returned.TryGetValue(outputs[ordinal], out value) ? (int?)value : null);
            }
            tokens.Done(0xFE, 0, 0);
            return tokens.ToArray();
        }

        static IEnumerable<SystemLogRow> InRange(Dictionary<string, object> parameters)
        {
            var begin = (DateTime)parameters["@BeginTime"];
            var end = (DateTime)parameters["@EndTime"];
            return rows.Where(r => begin <= r.Time && r.Time <= end);
        }

        static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26:   // INTN
                case 0x68:   // BITN
                case 0x6F:   // DATETIMN
                    reader.ReadByte();
                    byte length = reader.ReadByte();
                    if (length == 0)
                        return null;
                    if (type == 0x6F)
                        return baseDate.AddDays(reader.ReadInt32()).AddMilliseconds(Math.Round(reader.ReadUInt32() * 10 / 3.0));
                    long value = length == 1 ? reader.ReadByte() : length == 2 ? reader.ReadInt16() : length == 4 ? reader.ReadInt32() : reader.ReadInt64();
                    return type == 0x68 ? (object)(value != 0) : (int)value;
                case 0xE7:   // NVARCHAR
                    reader.ReadUInt16();
                    reader.ReadBytes(5);
                    ushort bytes = reader.ReadUInt16();
                    return bytes == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(bytes));
                default:
                    // An unhandled parameter type ends the connection with no reply, since Serve
                    // swallows the IOException, while SQL Server accepts every parameter type.
                    throw new IOException("Parameter type 0x" + type.ToString("X2") + " is not served.");
            }
        }
        #endregion

        /// <summary>
        /// Writes the tokens of a tabular result.
        /// </summary>
        class Tokens : BinaryWriter
        {
            public Tokens() : base(new MemoryStream(), Encoding.Unicode) { }

            public byte[] ToArray() { return ((MemoryStream)BaseStream).ToArray(); }

            /// <summary>
            /// A token whose body starts with its length.
            /// </summary>
            public void Token(byte token, Tokens body)
            {
                byte[] bytes = body.ToArray();
                Write(token);
                Write((ushort)bytes.Length);
                Write(bytes);
            }

            public void BVarChar(string text)
            {
                Write((byte)text.Length);
                Write(Encoding.Unicode.GetBytes(text));
            }

            public void Done(byte token, ushort status, long count)
            {
                Write(token);
                Write(status);
                Write((ushort)0);
                Write(count);
            }

            public void EnvChange(byte type, byte[] value)
            {
                Write((byte)0xE3);
                Write((ushort)(value.Length + 3));
                Write(type);
                Write((byte)(type == 7 ? value.Length : value.Length / 2));
                Write(value);
                Write((byte)0);
            }

            void Column(string name, byte type)
            {
                Write(0);
                Write((ushort)0x0001);
                Write(type);
                if (type == 0xE7)
                {
                    Write((ushort)8000);
                    Write(collation);
                }
                else
                    Write((byte)(type == 0x6F ? 8 : 4));
                BVarChar(name);
            }

            public void ColumnMetadata()
            {
                Write((byte)0x81);
                Write((ushort)7);
                Column("ID", 0x26);
                Column("Source", 0xE7);
                Column("Type", 0x26);
                Column("Time", 0x6F);
                Column("MachineName", 0xE7);
                Column("Category", 0xE7);
                Column("Content", 0xE7);
            }

            public void DayColumnMetadata()
            {
                Write((byte)0x81);
                Write((ushort)1);
                Column("Time", 0x26);
            }

            public void IntN(int? value)
            {
                Write((byte)(value.HasValue ? 4 : 0));
                if (value.HasValue)
                    Write(value.Value);
            }

            void NVarChar(string text)
            {
                Write((ushort)(text == null ? 0xFFFF : text.Length * 2));
                if (text != null)
                    Write(Encoding.Unicode.GetBytes(text));
            }

            public void Row(SystemLogRow row)
            {
                Write((byte)0xD1);
                IntN(row.ID);
                NVarChar(row.Source);
                IntN(row.Type);
                Write((byte)8);
                Write((row.Time - baseDate).Days);
                Write((uint)Math.Round(row.Time.TimeOfDay.TotalMilliseconds * 3 / 10));
                NVarChar(row.MachineName);
                NVarChar(row.Category);
                NVarChar(row.Content);
            }

            public void ReturnValue(int ordinal, string name, int? value)
            {
                Write((byte)0xAC);
                Write((ushort)ordinal);
                BVarChar(name);
                Write((byte)0x01);
                Write(0);
                Write((ushort)0x0001);
                Write((byte)0x26);
                Write((byte)4);
                IntN(value);
            }
        }
    }
}
