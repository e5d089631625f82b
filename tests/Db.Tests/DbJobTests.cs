/*
 * Runs Db against the SQLite-backed server from stubs/SqlServer inside the test process. StandIn
 * is an xUnit class fixture, so one server and one temporary database file serve every test in
 * DbJobTests, while each test gets its own Db from the constructor. The tests therefore create
 * their tables under distinct names. NewDb points the connection string at whatever port the
 * listener received, and Dispose stops the listener and deletes the file after the class's tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

/// <summary>
/// 在测试进程中启动stubs/SqlServer，使用一个新的临时SQLite文件
/// </summary>
public class StandIn : IDisposable
{
    /// <summary>
    /// GetTempFileName creates an empty file, which SQLite opens as a new, empty database.
    /// </summary>
    private readonly string file = Path.GetTempFileName();
    private readonly TcpListener listener;

    public StandIn()
    {
        // Port 0 lets the operating system pick a free port, which NewDb reads back from
        // LocalEndpoint.
        listener = SqlServer.Start(0, file);
    }

    public Db NewDb()
    {
        // The user and password are arbitrary because the stub never checks them.
        return new Db(string.Format("Server=127.0.0.1,{0};Database=test;User Id=sa;Password=any;", ((IPEndPoint)listener.LocalEndpoint).Port));
    }

    public void Dispose()
    {
        // Stopping the listener makes AcceptTcpClient throw SocketException, which ends the accept
        // loop in Start.
        listener.Stop();
        File.Delete(file);
    }
}

public class DbJobTests : IClassFixture<StandIn>
{
    private readonly Db db;

    public DbJobTests(StandIn standIn)
    {
        db = standIn.NewDb();
    }

    /// <summary>
    /// values is a raw SQL VALUES list such as ('a', 1); with null, only the table is created.
    /// </summary>
    private void Create(string table, string values)
    {
        db.RunSql("create table " + table + " (name nvarchar(50), qty int, photo image)");
        if (values != null) db.RunSql("insert into " + table + " (name, qty) values " + values);
    }

    private static Dictionary<string, byte[]> Photo(params byte[] bytes)
    {
        return new Dictionary<string, byte[]> { { "@photo", bytes } };
    }

    [Fact]
    public void RunSqlReturnsChangedRowsOrMinusOne()
    {
        Create("run", null);
        Assert.Equal(2, db.RunSql("insert into run (name, qty) values ('a', 1), ('b', 2)"));
        Assert.Equal(2, db.RunSql("update run set qty = qty + 1"));
        // The test expects a failing statement to give -1 rather than throw.
        Assert.Equal(-1, db.RunSql("update missing set qty = 1"));
    }

    [Fact]
    public void RunSqlWithImageParameterStoresBytes()
    {
        Create("image", null);
        Assert.Equal(1, db.RunSql("insert into image (name, photo) values ('a', @photo)", Photo(0, 1, 255)));
        Assert.Equal(new byte[] { 0, 1, 255 }, (byte[])db.RunSqlValue("select photo from image"));
    }

    [Fact]
    public void BatchesCommitTogetherOrRollBack()
    {
        Create("batch", null);
        Assert.Equal(2, db.RunSql(new string[] { "insert into batch (name) values ('a')", "", "insert into batch (name) values ('b')" }));
        // The second statement fails, so the delete is rolled back and both rows are still counted
        // below.
        Assert.Equal(-1, db.RunSql(new string[] { "delete from batch", "insert into missing values (1)" }));
        Assert.Equal(2, db.GetCount("batch", "1 = 1"));
        // One parameter set serves every statement in the batch, and the blank statement must
        // neither fail the batch nor add to the count.
        Assert.Equal(2, db.RunSql(new string[] { "update batch set photo = @photo", " " }, Photo(7, 8)));
        // This batch fails, so the rows keep the photo { 7, 8 } that the check below reads.
        Assert.Equal(-1, db.RunSql(new string[] { "delete from batch", "update missing set photo = @photo" }, Photo(9)));
        Assert.Equal(new byte[] { 7, 8 }, (byte[])db.RunSqlValue("select photo from batch where name = 'b'"));
    }

    [Fact]
    public void ValuesAndCounts()
    {
        Create("counted", "('a', 1), ('b', 2), ('O''Brien', 3)");
        Assert.Equal(3, db.GetCount("select count(*) from counted"));
        Assert.Equal(2, db.GetCount("counted", "qty > 1"));
        Assert.Equal(1, db.GetCount("counted", "name", "O'Brien"));
        Assert.Equal(-1, db.GetCount("missing", "1 = 1"));
        Assert.Equal(6, db.RunSqlValue("select sum(qty) from counted"));
        // On a failing query RunSqlValue returns null, just as GetCount returns -1 above.
        Assert.Null(db.RunSqlValue("select qty from missing"));
    }

    [Fact]
    public void DataSetsTablesAndRows()
    {
        Create("readable", "('a', 1), ('b', 2)");
        DataSet ds = db.GetDataSet("select * from readable; select count(*) from readable");
        Assert.Equal(2, ds.Tables.Count);
        Assert.Equal(2, ds.Tables[1].Rows[0][0]);
        Assert.Equal(2, db.GetTable("readable").Rows.Count);
        Assert.Equal("b", db.GetDataTable("select name from readable where qty = 2").Rows[0]["name"]);
        Assert.Equal(2, db.GetDataTable("readable", "name", "b").Rows[0]["qty"]);
        // GetDataTable gives null on a failing query, and GetDataRow gives null when no row
        // matches.
        Assert.Null(db.GetDataTable("select * from missing"));
        Assert.Equal("a", db.GetDataRow("select name from readable order by qty")["name"]);
        Assert.Null(db.GetDataRow("readable", "name", "none"));
    }

    [Fact]
    public void DataReaderReadsRowsAndClosesItsConnection()
    {
        Create("reader", "('a', 1), ('b', 2)");
        List<string> names = new List<string>();
        using (SqlDataReader reader = db.GetDataReader("select name from reader order by name"))
        {
            while (reader.Read()) names.Add(reader.GetString(0));
        }
        Assert.Equal(new[] { "a", "b" }, names);
        // Reads Db's private field con by reflection, so renaming that field breaks this test.
        // Disposing the reader must have left that connection closed.
        SqlConnection con = (SqlConnection)typeof(Db).GetField("con", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(db);
        Assert.Equal(ConnectionState.Closed, con.State);
    }

    [Fact]
    public void InsertUpdateAndDelete()
    {
        Create("item", null);
        Dictionary<string, string> photo = new Dictionary<string, string> { { "photo", "@photo" } };
        Assert.Equal(1, db.Insert("item", new Dictionary<string, string> { { "name", "a" } }));
        // This row has a null name until the string update below finds it by qty = 2 and names it
        // b.
        Assert.Equal(1, db.Insert("item", new Dictionary<string, int> { { "qty", 2 } }));
        Assert.Equal(1, db.Insert("item", new Dictionary<string, string> { { "name", "c" }, { "photo", "@photo" } }, Photo(1)));
        Assert.Equal(1, db.Update("item", new Dictionary<string, int> { { "qty", 5 } }, "name", "a"));
        Assert.Equal(1, db.Update("item", new Dictionary<string, string> { { "name", "b" } }, "qty = 2"));
        Assert.Equal(1, db.Update("item", photo, Photo(2), "name", "a"));
        DataTable dt = db.GetDataTable("select name, qty, photo from item order by name");
        Assert.Equal(new object[] { "a", 5, new byte[] { 2 } }, dt.Rows[0].ItemArray);
        Assert.Equal(new object[] { "b", 2, DBNull.Value }, dt.Rows[1].ItemArray);
        Assert.Equal(new object[] { "c", DBNull.Value, new byte[] { 1 } }, dt.Rows[2].ItemArray);
        Assert.Equal(1, db.Delete("item", "name", "b"));
        // An empty condition deletes every remaining row, a and c, so the result is 2.
        Assert.Equal(2, db.Delete("item", ""));
        Assert.Equal(0, db.GetCount("item", "1 = 1"));
        // A value that starts with @ but holds a space must be stored and matched as plain text,
        // unlike the bare "@photo" in earlier calls.
        Assert.Equal(1, db.Insert("item", new Dictionary<string, string> { { "name", "@a b" } }));
        Assert.Equal(1, db.Update("item", new Dictionary<string, string> { { "name", "@c d" } }, "name", "@a b"));
        Assert.Equal(1, db.GetCount("item", "name", "@c d"));
    }
}
