/*
 * Checks the SQL text that Db's static builders return, with no database involved. The expected
 * strings fix the rules. Columns follow dictionary order, with string dictionaries before the int
 * and decimal ones. String values are quoted with each ' doubled, while "@photo" and "null" stay
 * bare. The table name is trimmed, and a blank table or no values yields an empty string.
 */
using System.Collections.Generic;
using Xunit;

public class SqlBuildingTests
{
    [Fact]
    public void InsertQuotesStringsButLeavesParametersNullAndIntsBare()
    {
        Dictionary<string, string> strValue = new Dictionary<string, string> { { "name", "O'Brien" }, { "photo", "@photo" }, { "note", "null" } };
        Dictionary<string, int> intValue = new Dictionary<string, int> { { "qty", 3 } };
        // The table name " item " comes out trimmed as item.
        Assert.Equal("insert into item (name, photo, note, qty) values ('O''Brien', @photo, null, 3)", Db.GetInsertSql(" item ", strValue, intValue));
    }

    [Fact]
    public void InsertWithDecimalsWritesNullForMissingValue()
    {
        Dictionary<string, string> strValue = new Dictionary<string, string> { { "name", "ink" } };
        Dictionary<string, decimal?> decValue = new Dictionary<string, decimal?> { { "price", 9.5m }, { "qty", null } };
        Assert.Equal("insert into item (name, price, qty) values ('ink', 9.5, null)", Db.GetInsertSql("item", strValue, null, decValue));
        // A second string dictionary adds its columns after the first one's and before the
        // decimals.
        Assert.Equal("insert into item (name, note, price, qty) values ('ink', 'blue', 9.5, null)", Db.GetInsertSql("item", strValue, new Dictionary<string, string> { { "note", "blue" } }, decValue));
    }

    [Fact]
    public void InsertWithBlankTableOrNoValuesIsEmpty()
    {
        Assert.Equal("", Db.GetInsertSql(" ", new Dictionary<string, string> { { "name", "a" } }));
        Assert.Equal("", Db.GetInsertSql("item", new Dictionary<string, string>(), new Dictionary<string, int>()));
    }

    [Fact]
    public void UpdateSetsStringAndIntValuesWithWhereOnlyWhenGiven()
    {
        Dictionary<string, string> strValue = new Dictionary<string, string> { { "name", "a'b" } };
        Dictionary<string, int> intValue = new Dictionary<string, int> { { "qty", 2 } };
        Assert.Equal("update item set name = 'a''b', qty = 2 where id = 1", Db.GetUpdateSql("item", strValue, intValue, "id = 1"));
        // A blank condition leaves out the where clause, here and in GetDeleteSql below.
        Assert.Equal("update item set qty = 2", Db.GetUpdateSql("item", intValue, " "));
        Assert.Equal("update item set name = 'a''b' where name = 'O''Brien'", Db.GetUpdateSql("item", strValue, "name", "O'Brien"));
    }

    [Fact]
    public void DeleteWithAndWithoutConditionAndBlankTable()
    {
        Assert.Equal("delete from item where name = 'O''Brien'", Db.GetDeleteSql("item", "name", "O'Brien"));
        Assert.Equal("delete from item", Db.GetDeleteSql("item", ""));
        // A blank table gives an empty string even when a condition is given.
        Assert.Equal("", Db.GetDeleteSql(" ", "id = 1"));
    }
}
