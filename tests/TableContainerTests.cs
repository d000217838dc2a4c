/*
 * Checks that TableContainer splits a reply into rows at <ENDROW> and values at <ENDVALUE>,
 * indexed [row][column], and that an empty reply gives zero rows and columns.
 */
using de.garneno.EB.DB;
using Xunit;

public class TableContainerTests
{
    [Fact]
    public void ParsesRowsAndValuesAndTheEmptyReply()
    {
        var table = new TableContainer("1<ENDVALUE>a<ENDROW>2<ENDVALUE>b<ENDROW>");
        Assert.Equal(2, table.rowCount);
        Assert.Equal(2, table.colCount);
        Assert.Equal("b", table[1][1]);

        var empty = new TableContainer("");
        Assert.Equal(0, empty.rowCount);
        Assert.Equal(0, empty.colCount);
    }
}
