/*
 * Wraps one SQL Server connection that is created lazily from a connection string. It builds
 * insert, update, delete and count statements by joining table names, dictionaries of column
 * values and where text into SQL strings, then runs them. Every executing method calls Open, which
 * creates the connection on first use and opens it if it is closed. Except for GetDataReader, each
 * of them closes the connection again in a finally block, so the connection object is reused but
 * stays open only for the length of one call. Failures become sentinel results: -1 for statement
 * runs, and null for scalars, data sets, tables and rows. The static builders return an empty
 * string when there is nothing to write, and the instance Insert, Update and Delete wrappers turn
 * that into 0 without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

public class Db : IDisposable
{
    /// <summary>
    /// Built by the first Open and reused by every later call; Dispose sets it back to null, so the
    /// next Open builds a fresh connection from con_str.
    /// </summary>
    private SqlConnection con;
    private string con_str;
    public Db(string conStr)
    {
        // Only stores the string; no connection is created or opened until the first Open.
        con_str = conStr;
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    ~Db()
    {
        // Each step sits in its own empty catch, so a failure while closing or disposing during
        // finalization does not escape, and a failed Close still lets Dispose run.
        try
        {
            if (con != null)
            {//关闭数据库连接
                con.Close();
            }
        }
        catch { }
        //释放数据库资源
        try { Dispose(); }
        catch { }
    }
    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        // Setting con to null makes a second call do nothing, and it leaves the instance usable
        // because Open creates a new connection when con is null.
        if (con != null)
        {
            con.Dispose();
            con = null;
        }
    }

    /// <summary>
    /// 转义字符串值中的单引号
    /// </summary>
    private static string EscapeValue(string value)
    {
        // Doubling each single quote lets the value sit inside a '...' SQL literal: O'Brien
        // becomes O''Brien. Null is returned as null, and string.Format writes it as nothing, so
        // callers end up with ''.
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// 打开数据库连接
    /// </summary>
    protected void Open()
    {
        if (con == null)
        {
            con = new SqlConnection(con_str);
        }
        // Only a Closed connection is opened; a connection in any other state is left as it is.
        if (con.State.Equals(ConnectionState.Closed))
        {
            con.Open();
        }
    }

    /// <summary>
    /// 关闭数据库连接
    /// </summary>
    public void Close()
    {
        // Closes the connection but keeps the object in con, so the next Open reopens the same
        // instance.
        if (con != null)
        {
            con.Close();
        }
    }

    #region 执行无返回值的sql语句

    /// <summary>
    /// 执行没有返回值的sql语句
    /// </summary>
    /// <param name="sql">需要执行的sql语句，过程名前需要加”execute“</param>
    public int RunSql(string sql)
    {
        // Holds the row count from ExecuteNonQuery, or -1 when any step throws. ExecuteNonQuery
        // itself also returns -1 for statements that report no row count.
        int ret = 0;
        try
        {
            Open();
            SqlCommand cmd = new SqlCommand(sql, con);
            ret = cmd.ExecuteNonQuery();
        }
        catch
        {
            ret = -1;
        }
        finally
        {
            // Runs on success and on failure, so the connection is closed again before the result
            // is returned.
            Close();
        }
        return ret;
    }

    public int RunSql(string sql, Dictionary<string, byte[]> param)
    {
        int ret = 0;
        try
        {
            Open();
            SqlCommand cmd = new SqlCommand(sql, con);
            // Only keys whose text occurs in the SQL become parameters, so one dictionary can hold
            // blobs for several statements. Keys must be written as they appear in the SQL, for
            // example @photo. The test is a plain substring match.
            foreach (string key in param.Keys)
            {
                if (sql.Contains(key))
                {
                    // Every matched value is bound with the Image type, whatever the column
                    // actually is.
                    cmd.Parameters.Add(key, SqlDbType.Image).Value = param[key];
                }
            }
            ret = cmd.ExecuteNonQuery();
        }
        catch
        {
            ret = -1;
        }
        finally
        {
            Close();
        }
        return ret;
    }

    #endregion

    #region 执行标量sql语句

    public object RunSqlValue(string sql)
    {
        // Stays null when the command throws. When it succeeds, ExecuteScalar gives the first
        // column of the first row, null when there are no rows, or DBNull when that cell is null.
        object o = null;
        try
        {
            Open();
            SqlCommand cmd = new SqlCommand(sql, con);
            o = cmd.ExecuteScalar();
        }
        catch
        {
        }
        finally
        {
            Close();
        }
        return o;
    }

    public int GetCount(string sql)
    {
        object o = RunSqlValue(sql);
        // A null scalar from RunSqlValue, whether from a failure or from no rows, is reported as
        // -1.
        if (o == null) return -1;
        // Unboxing needs a boxed int, which is what count(*) returns.
        return (int)o;
    }

    public int GetCount(string tableName, string where)
    {
        // The where text is used verbatim: GetCount("users", "age > 3") runs select count(*) from
        // users where age > 3.
        return GetCount(string.Format("select count(*) from {0} where {1}", tableName, where));
    }

    public int GetCount(string tableName, string field, string value)
    {
        // Builds a quoted equality test: field name with value O'Brien gives name = 'O''Brien'.
        return GetCount(tableName, string.Format("{0} = '{1}'", field, EscapeValue(value)));
    }

    #endregion
    /// <summary>
    /// 执行一批没有返回值的sql语句
    /// </summary>
    /// <param name="sql">过程名前需要加”execute“</param>
    public int RunSql(string[] sql)
    {
        // Sum of the row counts of all statements when the batch commits, or -1 after a rollback.
        int ret = 0;
        SqlTransaction trans = null;
        try
        {
            Open();
            // The transaction is started after Open, and each command is given trans, because
            // ADO.NET refuses to run a command on a connection with a pending local transaction
            // unless the command is enlisted in it.
            trans = con.BeginTransaction();
            foreach (string s in sql)
            {
                // Null and empty entries are skipped, so arrays with blank slots can be passed as
                // they are.
                if (!string.IsNullOrEmpty(s))
                {
                    SqlCommand cmd = new SqlCommand(s, con, trans);
                    ret += cmd.ExecuteNonQuery();
                }
            }
            // Reached only if every statement ran, so the batch is applied as a whole or not at
            // all.
            trans.Commit();
        }
        catch
        {
            // trans is still null when Open or BeginTransaction threw, and in that case there is
            // nothing to roll back.
            if (trans != null)
            {
                trans.Rollback();
            }
            ret = -1;
        }
        finally
        {
            Close();
        }
        return ret;
    }

    public int RunSql(string[] sql, Dictionary<string, byte[]> param)
    {
        int ret = 0;
        SqlTransaction trans = null;
        try
        {
            Open();
            trans = con.BeginTransaction();
            foreach (string c in sql)
            {
                // Unlike the overload above, strings made only of whitespace are skipped as well.
                if (!string.IsNullOrEmpty(c.Trim()))
                {
                    SqlCommand cmd = new SqlCommand(c, con, trans);
                    // Parameters are matched to each statement separately, so a blob is bound only
                    // to the statements whose text names its key.
                    foreach (string key in param.Keys)
                    {
                        if (c.Contains(key))
                        {
                            cmd.Parameters.Add(key, SqlDbType.Image).Value = param[key];
                        }
                    }
                    ret += cmd.ExecuteNonQuery();
                }
            }
            trans.Commit();
        }
        catch
        {
            if (trans != null)
            {
                trans.Rollback();
            }
            ret = -1;
        }
        finally
        {
            Close();
        }
        return ret;
    }

    #region 获取内容，并填充到dataset中        

    /// <summary>
    /// 返回指定的数据集
    /// </summary>
    public DataSet GetDataSet(string sql)
    {
        // On success the filled set is returned after the finally block has closed the connection;
        // on any failure the result is null.
        try
        {
            Open();
            SqlDataAdapter da = new SqlDataAdapter(sql, con);
            DataSet ds = new DataSet();
            da.Fill(ds);
            return ds;
        }
        catch
        {
            return null;
        }
        finally
        {
            Close();
        }
    }
    /// <summary>
    /// 返回指定的数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    public DataTable GetTable(string tableName)
    {
        // Selects every column and row of the named table through GetDataTable, so a failure gives
        // null.
        return GetDataTable(string.Format("select * from {0}", tableName));
    }

    /// <summary>
    /// 返回指定的数据表
    /// </summary>
    public DataTable GetDataTable(string sql)
    {
        // Returns a filled table, or null on any failure. An empty table means the query ran and
        // matched no rows.
        try
        {
            Open();
            SqlDataAdapter da = new SqlDataAdapter(sql, con);
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }
        catch
        {
            return null;
        }
        finally
        {
            Close();
        }
    }
    public DataTable GetDataTable(string tableName, string fieldName, string fieldValue)
    {
        return GetDataTable(string.Format("select * from {0} where {1} = '{2}'", tableName, fieldName, EscapeValue(fieldValue)));
    }
    public DataRow GetDataRow(string sql)
    {
        // Both a failed query and an empty result end in null, so callers cannot tell them apart.
        DataTable dt = GetDataTable(sql);
        if (dt != null && dt.Rows.Count > 0)
        {
            // Only the first row is returned; any further rows are dropped.
            return dt.Rows[0];
        }
        return null;
    }
    public DataRow GetDataRow(string tableName, string fieldName, string fieldValue)
    {
        return GetDataRow(string.Format("select * from {0} where {1} = '{2}'", tableName, fieldName, EscapeValue(fieldValue)));
    }
    #endregion

    /// <summary>
    /// 返回指定的数据记录
    /// </summary>
    public SqlDataReader GetDataReader(string sql)
    {
        // The connection stays open after this returns. CommandBehavior.CloseConnection closes it
        // when the caller closes or disposes the reader, so the reader must be closed for the
        // connection to be released.
        Open();
        SqlCommand cmd = new SqlCommand(sql, con);
        return cmd.ExecuteReader(CommandBehavior.CloseConnection);
    }


    #region 数据表插入操作

    /// <summary>
    /// 获取插入指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要插入的值</param>
    public static string GetInsertSql(string tableName, Dictionary<string, string> strValue)
    {
        // Delegates with no int values; the three-argument builder treats a null dictionary as
        // empty.
        return GetInsertSql(tableName, strValue, null);
    }

    /// <summary>
    /// 获取插入指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要插入的值</param>
    public static string GetInsertSql(string tableName, Dictionary<string, int> intValue)
    {
        return GetInsertSql(tableName, null, intValue);
    }

    /// <summary>
    /// 获取插入指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要插入的值</param>
    /// <param name="intValue">需要插入的值</param>
    public static string GetInsertSql(string tableName, Dictionary<string, string> strValue, Dictionary<string, int> intValue)
    {
        // Returns "" when the trimmed table name is empty or when both dictionaries are null or
        // empty, and callers treat "" as nothing to do.
        string tn = tableName.Trim();
        if (string.IsNullOrEmpty(tn) || ((strValue == null || strValue.Count <= 0) && (intValue == null || intValue.Count <= 0))) return "";
        StringBuilder sb = new StringBuilder("insert into ");
        sb.Append(tn);
        sb.Append(" (");
        StringBuilder sbValue = new StringBuilder(" values (");
        // Counts the columns already written across both dictionaries, so the separator logic puts
        // exactly one comma between every pair of columns and values.
        int i = 0;
        if (strValue != null)
        {
            //添加字符串值
            foreach (KeyValuePair<string, string> pair in strValue)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                    sbValue.Append(", ");
                }
                sb.Append(pair.Key);
                // A value is quoted and escaped unless it is non-empty and either a single
                // parameter name matching @word or the exact text null. So "abc" becomes 'abc',
                // "@img" stays @img, "null" stays null, and both "" and "NULL" become quoted
                // strings.
                if (string.IsNullOrEmpty(pair.Value) || (!Regex.IsMatch(pair.Value, @"^@\w+$") && pair.Value != "null"))
                {
                    sbValue.AppendFormat("'{0}'", EscapeValue(pair.Value));
                }
                else
                {
                    sbValue.Append(pair.Value);
                }
                i++;
            }
        }

        if (intValue != null)
        {
            //添加整数值
            foreach (KeyValuePair<string, int> pair in intValue)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                    sbValue.Append(", ");
                }
                sb.Append(pair.Key);
                // Integers are written bare, without quotes.
                sbValue.Append(pair.Value);
                i++;
            }
        }
        sb.Append(")");
        sbValue.Append(")");
        // Joins the column list and the value list: table t with {name: "a"} and {age: 3} gives
        // insert into t (name, age) values ('a', 3).
        sb.Append(sbValue);
        return sb.ToString();
    }

    public static string GetInsertSql(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, string> strValue2, Dictionary<string, Decimal?> decValue)
    {
        string tn = tableName.Trim();
        // Returns "" when the table name is empty or when all three dictionaries are null or
        // empty.
        if (string.IsNullOrEmpty(tn) || ((strValue == null || strValue.Count <= 0) && (strValue2 == null || strValue2.Count <= 0) && (decValue == null || decValue.Count <= 0))) return "";
        StringBuilder sb = new StringBuilder("insert into ");
        sb.Append(tn);
        sb.Append(" (");
        StringBuilder sbValue = new StringBuilder(" values (");
        int i = 0;
        if (strValue != null || strValue2 != null)
        {
            //添加字符串值
            foreach (KeyValuePair<string, string> pair in (strValue ?? new Dictionary<string, string>()).Concat(strValue2 ?? new Dictionary<string, string>()))
            {
                if (i != 0)
                {
                    sb.Append(", ");
                    sbValue.Append(", ");
                }
                sb.Append(pair.Key);
                if (string.IsNullOrEmpty(pair.Value) || (!Regex.IsMatch(pair.Value, @"^@\w+$") && pair.Value != "null"))
                {
                    sbValue.AppendFormat("'{0}'", EscapeValue(pair.Value));
                }
                else
                {
                    sbValue.Append(pair.Value);
                }
                i++;
            }
        }
        if (decValue != null)
        {
            //添加数值
            foreach (KeyValuePair<string, Decimal?> pair in decValue)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                    sbValue.Append(", ");
                }
                sb.Append(pair.Key);
                // A missing decimal is written as the SQL keyword null.
                if (!pair.Value.HasValue)
                {
                    sbValue.Append("null");
                }
                else
                {
                    // The invariant culture always writes a dot as the decimal separator: 3.5m
                    // becomes 3.5 even where the current culture would write 3,5.
                    sbValue.Append(pair.Value.Value.ToString(CultureInfo.InvariantCulture));
                }
                i++;
            }
        }

        sb.Append(")");
        sbValue.Append(")");
        sb.Append(sbValue);
        return sb.ToString();
    }

    /// <summary>
    /// 插入数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要插入的值</param>
    public int Insert(string tableName, Dictionary<string, string> strValue)
    {
        // The cast picks the int overload; a bare null would match both the int and the byte[]
        // three-argument overloads.
        return Insert(tableName, strValue, (Dictionary<string, int>)null);
    }

    /// <summary>
    /// 插入数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要插入的值</param>
    public int Insert(string tableName, Dictionary<string, int> intValue)
    {
        return Insert(tableName, null, intValue);
    }

    /// <summary>
    /// 插入数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要插入的值</param>
    /// <param name="intValue">需要插入的值</param>
    public int Insert(string tableName, Dictionary<string, string> strValue, Dictionary<string, int> intValue)
    {
        string sql = GetInsertSql(tableName, strValue, intValue);
        // An empty builder result returns 0 without opening the connection, so 0 can mean either
        // no values or no rows affected, while -1 means the statement failed.
        if (string.IsNullOrEmpty(sql)) return 0;
        return RunSql(sql);
    }

    /// <summary>
    /// 插入数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要插入的值</param>
    public int Insert(string tableName, Dictionary<string, string> strValue, Dictionary<string, byte[]> param)
    {
        return Insert(tableName, strValue, null, param);
    }

    /// <summary>
    /// 插入数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要插入的值</param>
    public int Insert(string tableName, Dictionary<string, int> intValue, Dictionary<string, byte[]> param)
    {
        return Insert(tableName, null, intValue, param);
    }

    /// <summary>
    /// 插入数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要插入的值</param>
    /// <param name="intValue">需要插入的值</param>
    public int Insert(string tableName, Dictionary<string, string> strValue, Dictionary<string, int> intValue, Dictionary<string, byte[]> param)
    {
        string sql = GetInsertSql(tableName, strValue, intValue);
        if (string.IsNullOrEmpty(sql)) return 0;
        // For a blob column, the string dictionary maps the column to a parameter name such as
        // @photo, which the builder leaves unquoted, and param maps @photo to the bytes.
        return RunSql(sql, param);
    }

    #endregion

    #region 数据表更新操作

    /// <summary>
    /// 获取更新指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public static string GetUpdateSql(string tableName, Dictionary<string, string> strValue,
        string fieldName, string fieldValue)
    {
        // Turns the field and value into a quoted equality where clause, escaping the value, and
        // hands it to the where-text overload.
        return GetUpdateSql(tableName, strValue, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 获取更新指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public static string GetUpdateSql(string tableName, Dictionary<string, string> strValue, string where)
    {
        // The cast picks the dictionary overload; a bare null would also fit the fieldName,
        // fieldValue overload.
        return GetUpdateSql(tableName, strValue, (Dictionary<string, int>)null, where);
    }

    /// <summary>
    /// 获取更新指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public static string GetUpdateSql(string tableName, Dictionary<string, int> intValue,
        string fieldName, string fieldValue)
    {
        return GetUpdateSql(tableName, intValue, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 获取更新指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public static string GetUpdateSql(string tableName, Dictionary<string, int> intValue, string where)
    {
        return GetUpdateSql(tableName, null, intValue, where);
    }

    /// <summary>
    /// 获取更新指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public static string GetUpdateSql(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, int> intValue, string fieldName, string fieldValue)
    {
        return GetUpdateSql(tableName, strValue, intValue, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 获取更新指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public static string GetUpdateSql(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, int> intValue, string where)
    {
        string tn = tableName.Trim();
        // Returns "" when the trimmed table name is empty or when neither dictionary has any
        // entries.
        if (string.IsNullOrEmpty(tn) || ((strValue == null || strValue.Count <= 0) && (intValue == null || intValue.Count <= 0))) return "";
        StringBuilder sb = new StringBuilder("update ");
        sb.Append(tn);
        sb.Append(" set ");
        int i = 0;

        //添加字符串值
        if (strValue != null)
        {
            foreach (KeyValuePair<string, string> pair in strValue)
            {
                if (i != 0) sb.Append(", ");
                sb.Append(pair.Key);
                sb.Append(" = ");
                // Uses the same quoting rule as the insert builders: @word parameter names and the
                // exact text null go in bare, and everything else is escaped and quoted.
                if (string.IsNullOrEmpty(pair.Value) || (!Regex.IsMatch(pair.Value, @"^@\w+$") && pair.Value != "null"))
                {
                    sb.AppendFormat("'{0}'", EscapeValue(pair.Value));
                }
                else
                {
                    sb.Append(pair.Value);
                }
                i++;
            }
        }

        //添加整数值
        if (intValue != null)
        {
            foreach (KeyValuePair<string, int> pair in intValue)
            {
                if (i != 0) sb.Append(", ");
                sb.Append(pair.Key);
                sb.Append(" = ");
                sb.Append(pair.Value);
                i++;
            }
        }

        // An empty or whitespace-only where leaves the clause out, so the statement then updates
        // every row of the table.
        string w = where.Trim();
        if (!string.IsNullOrEmpty(w))
        {
            sb.Append(" where ");
            sb.Append(w);
        }

        // Example: table t with {name: "a"}, {age: 3} and " id = 1 " gives update t set name =
        // 'a', age = 3 where id = 1.
        return sb.ToString();
    }


    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public int Update(string tableName, Dictionary<string, string> strValue,
        string fieldName, string fieldValue)
    {
        // Builds a quoted equality condition from the field and value, and calls the where-text
        // overload.
        return Update(tableName, strValue, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public int Update(string tableName, Dictionary<string, string> strValue, string where)
    {
        // The cast selects the dictionary overload; a bare null would also fit the fieldName,
        // fieldValue overload.
        return Update(tableName, strValue, (Dictionary<string, int>)null, where);
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public int Update(string tableName, Dictionary<string, int> intValue,
        string fieldName, string fieldValue)
    {
        return Update(tableName, intValue, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public int Update(string tableName, Dictionary<string, int> intValue, string where)
    {
        return Update(tableName, null, intValue, where);
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public int Update(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, int> intValue, string fieldName, string fieldValue)
    {
        return Update(tableName, strValue, intValue, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public int Update(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, int> intValue, string where)
    {
        // Returns 0 without touching the database when the builder has nothing to write; otherwise
        // it returns the row count from RunSql, or -1 on failure.
        string sql = GetUpdateSql(tableName, strValue, intValue, where);
        if (string.IsNullOrEmpty(sql)) return 0;
        return RunSql(sql);
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public int Update(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, byte[]> param, string where)
    {
        // Delegates with no int values and keeps the where text as given.
        return Update(tableName, strValue, null, param, where);
    }
    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public int Update(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, byte[]> param, string fieldName, string fieldValue)
    {
        return Update(tableName, strValue, null, param, fieldName, fieldValue);
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public int Update(string tableName, Dictionary<string, int> intValue,
        Dictionary<string, byte[]> param, string fieldName, string fieldValue)
    {
        return Update(tableName, null, intValue, param, fieldName, fieldValue);
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="fieldName">需要更新的字段</param>
    /// <param name="fieldValue">需要更新的字段的值</param>
    public int Update(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, int> intValue, Dictionary<string, byte[]> param, string fieldName, string fieldValue)
    {
        // Escapes the value and turns the pair into fieldName = 'value' before delegating to the
        // where-text overload.
        return Update(tableName, strValue, intValue, param, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 更新数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="strValue">需要更新的值</param>
    /// <param name="intValue">需要更新的值</param>
    /// <param name="where">更新条件</param>
    public int Update(string tableName, Dictionary<string, string> strValue,
        Dictionary<string, int> intValue, Dictionary<string, byte[]> param, string where)
    {
        string sql = GetUpdateSql(tableName, strValue, intValue, where);
        if (string.IsNullOrEmpty(sql)) return 0;
        // Binds only the param keys that appear in the built statement, so a column set to @photo
        // receives the bytes stored under @photo.
        return RunSql(sql, param);
    }
    #endregion

    /// <summary>
    /// 获取删除指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="fieldName">需要删除的字段</param>
    /// <param name="fieldValue">需要删除的字段的值</param>
    public static string GetDeleteSql(string tableName, string fieldName, string fieldValue)
    {
        // Builds a quoted equality condition from the field and value, with the value escaped.
        return GetDeleteSql(tableName, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 获取删除指定数据表的sql语句
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="where">删除条件</param>
    public static string GetDeleteSql(string tableName, string where)
    {
        string tn = tableName.Trim();
        // Only the table name is checked here; an empty where is allowed.
        if (string.IsNullOrEmpty(tn)) return "";
        StringBuilder sb = new StringBuilder("delete from ");
        sb.Append(tn);

        string w = where.Trim();
        // An empty or whitespace-only where leaves out the clause, so the statement deletes every
        // row of the table: GetDeleteSql("t", "") gives delete from t.
        if (!string.IsNullOrEmpty(w))
        {
            sb.Append(" where ");
            sb.Append(w);
        }

        return sb.ToString();
    }

    /// <summary>
    /// 删除数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="fieldName">需要删除的字段</param>
    /// <param name="fieldValue">需要删除的字段的值</param>
    public int Delete(string tableName, string fieldName, string fieldValue)
    {
        // Escapes the value and turns it into fieldName = 'value' before delegating to the
        // where-text overload.
        return Delete(tableName, string.Format("{0} = '{1}'", fieldName, EscapeValue(fieldValue)));
    }

    /// <summary>
    /// 删除数据表
    /// </summary>
    /// <param name="tableName">数据表名称</param>
    /// <param name="where">删除条件</param>
    public int Delete(string tableName, string where)
    {
        string sql = GetDeleteSql(tableName, where);
        // An empty table name gives "", which becomes 0 without a database call; otherwise it
        // returns the row count from RunSql, or -1 on failure.
        if (string.IsNullOrEmpty(sql)) return 0;
        return RunSql(sql);
    }
}
