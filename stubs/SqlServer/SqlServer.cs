// A stand-in for SQL Server, so that Db runs here: it speaks as much TDS to System.Data.SqlClient
// as Db's calls need and hands every statement to SQLite (Microsoft.Data.Sqlite), which does the work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;
using SQLitePCL;

public class SqlServer
{
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private Stream net;
    private SqliteConnection lite;
    private int packetSize = 4096;
    private long transaction;
    private MemoryStream o = new MemoryStream();
    private BinaryWriter w;
    private List<int> dones = new List<int>();

    /// <summary>
    /// dotnet run -- 端口 SQLite文件
    /// </summary>
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("SQL Server stand-in on 127.0.0.1," + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// 在127.0.0.1的指定端口上接受连接，每个连接在自己的线程中打开SQLite文件
    /// </summary>
    public static TcpListener Start(int port, string file)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Background(() =>
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                Background(() => new SqlServer().Serve(client, file));
            }
        });
        return listener;
    }

    private static void Background(ThreadStart start)
    {
        new Thread(start) { IsBackground = true }.Start();
    }

    private void Serve(TcpClient client, string file)
    {
        using (client)
        using (lite = new SqliteConnection("Data Source=" + file))
        {
            lite.Open();
            net = client.GetStream();
            w = new BinaryWriter(o);
            try
            {
                while (true)
                {
                    byte type;
                    byte[] m = Read(out type);
                    if (type == 0x12) Prelogin();
                    else if (type == 0x10) Login(m);
                    else Request(type, m);
                    Send();
                }
            }
            catch (IOException) { }
        }
    }

    /// <summary>
    /// 读取一个请求，它可能分在多个包中
    /// </summary>
    private byte[] Read(out byte type)
    {
        MemoryStream m = new MemoryStream();
        byte[] head = new byte[8];
        do
        {
            net.ReadExactly(head);
            byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
            net.ReadExactly(body);
            m.Write(body);
        } while ((head[1] & 1) == 0);
        type = head[0];
        return m.ToArray();
    }

    /// <summary>
    /// 发送回复，除最后一个外每个DONE都带MORE位
    /// </summary>
    private void Send()
    {
        w.Flush();
        byte[] b = o.ToArray();
        for (int i = 0; i + 1 < dones.Count; i++) b[dones[i]] |= 1;
        int at = 0;
        do
        {
            int n = Math.Min(packetSize - 8, b.Length - at);
            net.Write(new byte[] { 4, (byte)(at + n == b.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
            net.Write(b, at, n);
            at += n;
        } while (at < b.Length);
        o.SetLength(0);
        dones.Clear();
    }

    private void Prelogin()
    {
        //VERSION和ENCRYPTION（不支持加密）
        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
    }

    /// <summary>
    /// The user name and password in the login request are never checked, so any login succeeds,
    /// unlike SQL Server.
    /// </summary>
    private void Login(byte[] m)
    {
        packetSize = BitConverter.ToInt32(m, 8);
        string database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
        // The database named at login is only echoed back, and every connection works on the one
        // SQLite file whatever the name. SQL Server would switch to that database and fail the
        // login if it did not exist.
        EnvChange(1, BVarChar(database), BVarChar(""));
        EnvChange(7, BVarByte(Collation), BVarByte());
        EnvChange(4, BVarChar(packetSize.ToString()), BVarChar(packetSize.ToString()));
        byte[] name = BVarChar("SQLite stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(name.Length + 9));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        w.Write(name);
        w.Write(new byte[] { 16, 0, 0, 0 });
        Done(0, 0, 0);
    }

    private void Request(byte type, byte[] m)
    {
        //跳过ALL_HEADERS
        int p = BitConverter.ToInt32(m, 0);
        try
        {
            if (type == 0x01) Run(Encoding.Unicode.GetString(m, p, m.Length - p), null);
            else if (type == 0x03) Rpc(m, p + 2);
            else if (type == 0x0E) Transaction(BitConverter.ToUInt16(m, p));
            else throw new NotSupportedException("request type " + type);
        }
        catch (Exception e)
        {
            Error(e.Message);
        }
        if (dones.Count == 0) Done(0, 0, 0);
    }

    /// <summary>
    /// sp_executesql：@stmt、@params，然后是命名的参数
    /// </summary>
    private void Rpc(byte[] m, int p)
    {
        if (BitConverter.ToUInt16(m, p) != 10) throw new NotSupportedException("only sp_executesql");
        p += 4;
        string sql = null;
        Dictionary<string, byte[]> param = new Dictionary<string, byte[]>();
        while (p < m.Length)
        {
            string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
            p += m[p] * 2 + 2;
            byte type = m[p++];
            int len;
            if (type == 0xE7)
            {
                len = BitConverter.ToUInt16(m, p + 7);
                len = len == 0xFFFF ? -1 : len;
                p += 9;
            }
            else if (type == 0x63 || type == 0x22)
            {
                p += type == 0x63 ? 9 : 4;
                len = BitConverter.ToInt32(m, p);
                p += 4;
            }
            else throw new NotSupportedException("parameter type " + type);
            byte[] value = len < 0 ? null : m.AsSpan(p, len).ToArray();
            p += Math.Max(len, 0);
            if (sql == null) sql = Encoding.Unicode.GetString(value);
            else if (name != "") param[name] = value;
        }
        Run(sql, param);
    }

    private void Transaction(ushort request)
    {
        byte[] id = BitConverter.GetBytes(request == 5 ? ++transaction : transaction);
        new SqliteCommand(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", lite).ExecuteNonQuery();
        if (request == 5) EnvChange(8, BVarByte(id), BVarByte());
        else EnvChange((byte)(request == 7 ? 9 : 10), BVarByte(), BVarByte(id));
        Done(0, 0, 0);
    }

    /// <summary>
    /// 逐条执行批中的语句：SELECT返回结果集，增删改返回影响的行数
    /// </summary>
    private void Run(string sql, Dictionary<string, byte[]> param)
    {
        while (!string.IsNullOrWhiteSpace(sql))
        {
            string text = sql;
            sqlite3_stmt stmt;
            // Statements are parsed and run by SQLite, not as T-SQL. SQLite-only syntax works,
            // T-SQL-only syntax fails, and declared types such as int or nvarchar(50) are not
            // enforced the way SQL Server enforces them.
            if (raw.sqlite3_prepare_v2(lite.Handle, text, out stmt, out sql) != raw.SQLITE_OK)
            {
                throw new SqliteException(raw.sqlite3_errmsg(lite.Handle).utf8_to_string(), raw.sqlite3_errcode(lite.Handle));
            }
            bool empty = stmt.IsInvalid;
            stmt.Dispose();
            if (empty) continue;
            using (SqliteCommand cmd = new SqliteCommand(text.Substring(0, text.Length - sql.Length), lite))
            {
                if (param != null)
                {
                    foreach (KeyValuePair<string, byte[]> pair in param)
                    {
                        cmd.Parameters.AddWithValue(pair.Key, (object)pair.Value ?? DBNull.Value);
                    }
                }
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    if (r.FieldCount > 0) Result(r);
                    else if (Regex.IsMatch(cmd.CommandText, @"^\s*(insert|update|delete|replace)\b", RegexOptions.IgnoreCase)) Done(0x10, 0, r.RecordsAffected);
                    else Done(0, 0, 0);
                }
            }
        }
    }

    /// <summary>
    /// 列类型：整数都在int范围内为int，否则bigint；实数为float；二进制为varbinary(max)；其余为nvarchar(max)
    /// </summary>
    private void Result(SqliteDataReader r)
    {
        int n = r.FieldCount;
        List<object[]> rows = new List<object[]>();
        while (r.Read())
        {
            object[] row = new object[n];
            r.GetValues(row);
            rows.Add(row);
        }
        w.Write((byte)0x81);
        w.Write((ushort)n);
        int[] kinds = new int[n];
        for (int c = 0; c < n; c++)
        {
            foreach (object[] row in rows)
            {
                object v = row[c];
                // Column types come from the stored values, not from the declared columns. A
                // decimal(10, 2) value such as 9.5 comes back as float, a whole one such as 9 as
                // int, and text as nvarchar(max), where SQL Server would report the declared
                // types.
                int k = v is long ? ((long)v == (int)(long)v ? 1 : 2) : v is double ? 3 : v is byte[] ? 4 : v is string ? 5 : 0;
                kinds[c] = Math.Max(kinds[c], k);
            }
            kinds[c] = kinds[c] == 0 ? 5 : kinds[c];
            w.Write(0);
            w.Write((ushort)1);
            if (kinds[c] == 1 || kinds[c] == 2) w.Write(new byte[] { 0x26, (byte)(kinds[c] * 4) });
            else if (kinds[c] == 3) w.Write(new byte[] { 0x6D, 8 });
            else if (kinds[c] == 4) w.Write(new byte[] { 0xA5, 0xFF, 0xFF });
            else
            {
                w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                w.Write(Collation);
            }
            w.Write(BVarChar(r.GetName(c)));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int c = 0; c < n; c++)
            {
                object v = row[c];
                if (kinds[c] < 4)
                {
                    w.Write((byte)(v is DBNull ? 0 : kinds[c] == 1 ? 4 : 8));
                    if (v is DBNull) continue;
                    if (kinds[c] == 1) w.Write((int)(long)v);
                    else if (kinds[c] == 2) w.Write((long)v);
                    else w.Write(Convert.ToDouble(v));
                }
                else if (v is DBNull) w.Write(-1L);
                else
                {
                    //PLP：总长度、一个块、结束符
                    byte[] b = kinds[c] == 4 && v is byte[] ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    w.Write((long)b.Length);
                    if (b.Length > 0)
                    {
                        w.Write(b.Length);
                        w.Write(b);
                    }
                    w.Write(0);
                }
            }
        }
        Done(0x10, 0xC1, rows.Count);
    }

    private void Done(ushort status, ushort cmd, long count)
    {
        w.Write((byte)0xFD);
        w.Flush();
        dones.Add((int)o.Position);
        w.Write(status);
        w.Write(cmd);
        w.Write(count);
    }

    private void Error(string message)
    {
        w.Write((byte)0xAA);
        w.Write((ushort)(message.Length * 2 + 14));
        // Every error is sent with the fixed number 50000 whatever failed, while SQL Server sends
        // each error's own number, such as 208 for an invalid object name.
        w.Write(50000);
        w.Write(new byte[] { 1, 16 });
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        w.Write(new byte[] { 0, 0 });
        w.Write(1);
        Done(2, 0, 0);
    }

    private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    private static byte[] BVarChar(string s)
    {
        return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
    }

    private static byte[] BVarByte(params byte[] b)
    {
        return new[] { (byte)b.Length }.Concat(b).ToArray();
    }
}
