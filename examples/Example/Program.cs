/*
 * Walks through Db's public calls against the database named by the connection string in args[0].
 * It creates table item, inserts rows from column-to-value dictionaries, then updates, counts and
 * reads them back through tables, rows, a data set and a reader. It then runs two statement
 * batches and deletes rows, printing each result. The steps build on each other, so the printed
 * numbers below assume a database where item does not exist yet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

public class Program
{
    /// <summary>
    /// dotnet run -- 连接字符串
    /// </summary>
    public static void Main(string[] args)
    {
        using (Db db = new Db(args[0]))
        {
            Console.WriteLine("create table: " + db.RunSql("create table item (name nvarchar(50), qty int, price decimal(10, 2), photo image)"));

            //插入
            Dictionary<string, string> strValue = new Dictionary<string, string>();
            strValue.Add("name", "pen");
            Dictionary<string, int> intValue = new Dictionary<string, int>();
            intValue.Add("qty", 3);
            Console.WriteLine("insert: " + db.Insert("item", strValue, intValue));
            // Reusing strValue and intValue gives this row qty 3 as well. The apostrophes need no
            // escaping here because Insert doubles them, as SqlBuildingTests shows.
            strValue["name"] = "O'Brien's book";
            // The string "@photo" is written bare rather than quoted, so it names the entry in
            // param, whose key must match it with the @ included.
            strValue.Add("photo", "@photo");
            Dictionary<string, byte[]> param = new Dictionary<string, byte[]>();
            param.Add("@photo", new byte[] { 1, 2, 3 });
            Console.WriteLine("insert with image: " + db.Insert("item", strValue, intValue, param));
            Dictionary<string, string> name = new Dictionary<string, string>();
            name.Add("name", "ink");
            Dictionary<string, decimal?> decValue = new Dictionary<string, decimal?>();
            decValue.Add("price", 9.5m);
            // qty sits in decValue because a Dictionary<string, int> cannot hold null. The built
            // SQL is insert into item (name, price, qty) values ('ink', 9.5, null).
            decValue.Add("qty", null);
            Console.WriteLine("insert decimal: " + db.RunSql(Db.GetInsertSql("item", name, null, decValue)));

            //更新
            intValue["qty"] = 5;
            Console.WriteLine("update where: " + db.Update("item", intValue, "name = 'pen'"));
            param["@photo"] = new byte[] { 4, 5 };
            Dictionary<string, string> photo = new Dictionary<string, string>();
            photo.Add("photo", "@photo");
            Console.WriteLine("update image by field: " + db.Update("item", photo, param, "name", "ink"));

            //计数和取值
            Console.WriteLine("count: " + db.GetCount("select count(*) from item"));
            // Pen has qty 5, O'Brien's book has 3 and ink has null, so the three counts print 3, 1
            // and 1 and the sum of qty prints 8.
            Console.WriteLine("count where: " + db.GetCount("item", "qty > 3"));
            Console.WriteLine("count field: " + db.GetCount("item", "name", "O'Brien's book"));
            Console.WriteLine("sum of qty: " + db.RunSqlValue("select sum(qty) from item"));

            //读取
            Console.WriteLine("table rows: " + db.GetTable("item").Rows.Count);
            Console.WriteLine("priced rows: " + db.GetDataTable("select * from item where price is not null").Rows.Count);
            // The update above set the ink photo to { 4, 5 }, so this prints 2. With no ink row
            // the index throws, and with a null photo the cast throws.
            Console.WriteLine("ink photo bytes: " + ((byte[])db.GetDataTable("item", "name", "ink").Rows[0]["photo"]).Length);
            Console.WriteLine("most qty: " + db.GetDataRow("select name from item order by qty desc")["name"]);
            Console.WriteLine("ink price: " + db.GetDataRow("item", "name", "ink")["price"]);
            DataSet ds = db.GetDataSet("select name from item; select count(*) from item");
            Console.WriteLine("data set tables: " + ds.Tables.Count);
            using (SqlDataReader reader = db.GetDataReader("select name, qty from item order by name"))
            {
                while (reader.Read())
                {
                    Console.WriteLine("reader: " + reader["name"] + " " + reader["qty"]);
                }
            }

            //一批语句在一个事务中
            Console.WriteLine("batch: " + db.RunSql(new string[] { "update item set qty = 1 where name = 'ink'", "delete from item where name = 'pen'" }));
            // The batch above commits its update and delete together and prints 2. Here the insert
            // fails, so the delete is rolled back with it: this prints -1 and the count after it
            // still prints 2.
            Console.WriteLine("failed batch: " + db.RunSql(new string[] { "delete from item", "insert into missing values (1)" }));
            Console.WriteLine("count after failed batch: " + db.GetCount("select count(*) from item"));

            //删除
            Console.WriteLine("delete by field: " + db.Delete("item", "name", "ink"));
            Console.WriteLine("delete where: " + db.Delete("item", "qty > 0"));
            Console.WriteLine("missing table: " + db.RunSql("update missing set qty = 1"));
        }
    }
}
