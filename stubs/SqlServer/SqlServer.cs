// Stand-in for Microsoft SQL Server, which cannot be had here: a TDS listener on 127.0.0.1:1433 that speaks as
// much of the protocol as Mono's SqlClient needs for PDFOpns.ExecuteQuery: pre-login without encryption, login
// (the database name picks an SQLite file in the data folder; any user and password are let in) and SQL batch.
// Each batch runs in SQLite; its result sets go back as text columns, SQLite's error as a SQL error.
// Usage: mono SqlServer.exe [data folder]   (default: ./data)
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

static class SqlServer
{
    const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, TabularResult = 0x04;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    static string dataFolder;

    static void Main(string[] args)
    {
        dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
        Directory.CreateDirectory(dataFolder);
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:1433, databases in " + dataFolder);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            string database = "master";
            try
            {
                for (byte[] message; (message = Receive(stream, out byte type)) != null;)
                {
                    if (type == PreLogin) Send(stream, PreLoginResponse());
                    else if (type == Login7) Send(stream, LoginResponse(database = DatabaseName(message)));
                    else if (type == SqlBatch) Send(stream, Run(database, message));
                    else return;
                }
            }
            catch (IOException) { }
        }
    }

    // A message is one or more packets: an 8-byte header (type, status, big-endian length, ...) and data,
    // the last packet marked by status bit 0x01.
    static byte[] Receive(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        type = 0;
        byte[] header = new byte[8];
        do
        {
            if (!ReadExactly(stream, header)) return null;
            type = header[0];
            var data = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(stream, data)) return null;
            message.Write(data, 0, data.Length);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    static bool ReadExactly(Stream stream, byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    static void Send(Stream stream, Tokens tokens)
    {
        byte[] data = tokens.ToArray();
        const int size = 4096 - 8;
        byte id = 1;
        for (int offset = 0; offset == 0 || offset < data.Length; offset += size)
        {
            int length = Math.Min(size, data.Length - offset);
            bool last = offset + length >= data.Length;
            stream.Write(new byte[] { TabularResult, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 }, 0, 8);
            stream.Write(data, offset, length);
        }
    }

    // Options VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID and MARS, then their data.
    static Tokens PreLoginResponse()
    {
        var t = new Tokens();
        byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (byte i = 0; i < options.Length; i++)
        {
            t.Bytes(i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length);
            offset += options[i].Length;
        }
        t.Bytes(0xFF);
        foreach (var option in options) t.Bytes(option);
        return t;
    }

    // LOGIN7 keeps the offset and length (in characters) of the database name at bytes 68 and 70.
    static string DatabaseName(byte[] login)
    {
        int offset = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
        return length == 0 ? "master" : Encoding.Unicode.GetString(login, offset, length * 2);
    }

    static Tokens LoginResponse(string database)
    {
        var t = new Tokens();
        t.Bytes(0xE3).UShort(3 + 2 * database.Length + 2 * "master".Length).Bytes(1).BVarChar(database).BVarChar("master");
        t.Bytes(0xE3).UShort(8).Bytes(7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0);
        const string name = "SQL Server stand-in";
        t.Bytes(0xAD).UShort(10 + 2 * name.Length).Bytes(1, 0x74, 0, 0, 4).BVarChar(name).Bytes(16, 0, 0, 0);
        return t.Done(0, 0);
    }

    // A batch carries ALL_HEADERS (its total length first) before the SQL text.
    static Tokens Run(string database, byte[] batch)
    {
        int headers = BitConverter.ToInt32(batch, 0);
        string sql = Encoding.Unicode.GetString(batch, headers, batch.Length - headers);
        var t = new Tokens();
        try
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, database + ".db")))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0) continue;
                        t.Bytes(0x81).UShort(reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                            t.Bytes(0, 0, 0, 0, 0x01, 0x00, 0xE7).UShort(8000).Bytes(0x09, 0x04, 0xD0, 0x00, 0x34).BVarChar(reader.GetName(i));
                        long rows = 0;
                        for (; reader.Read(); rows++)
                        {
                            t.Bytes(0xD1);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                if (reader.IsDBNull(i)) t.UShort(0xFFFF);
                                else t.UsVarBytes(Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)));
                            }
                        }
                        t.Done(DoneMore | DoneCount, rows);
                    } while (reader.NextResult());
                    return t.Done(reader.RecordsAffected >= 0 ? DoneCount : (ushort)0, Math.Max(0, reader.RecordsAffected));
                }
            }
        }
        catch (SqliteException ex)
        {
            string message = ex.Message.Replace("\r", "").Replace("\n", " ");
            t.Bytes(0xAA).UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 1 + 4).Int(1).Bytes(1, 16).UShort(message.Length)
                .Bytes(Encoding.Unicode.GetBytes(message)).BVarChar("").BVarChar("").Int(1);
            return t.Done(DoneError, 0);
        }
    }

    /// <summary>The data of a tabular-result message, little-endian as TDS tokens are.</summary>
    class Tokens : MemoryStream
    {
        public Tokens Bytes(params byte[] bytes) { Write(bytes, 0, bytes.Length); return this; }
        public Tokens UShort(int value) => Bytes((byte)value, (byte)(value >> 8));
        public Tokens Int(int value) => Bytes(BitConverter.GetBytes(value));
        public Tokens BVarChar(string text) => Bytes((byte)text.Length).Bytes(Encoding.Unicode.GetBytes(text));
        public Tokens UsVarBytes(byte[] bytes) => UShort(bytes.Length).Bytes(bytes);
        public Tokens Done(ushort status, long count) => Bytes(0xFD).UShort(status).UShort(0).Bytes(BitConverter.GetBytes(count));
    }
}
