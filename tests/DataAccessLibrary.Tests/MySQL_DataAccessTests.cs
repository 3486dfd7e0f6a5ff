/*
 * Tests MySQL_DataAccess against the live database: a query that matches no row still returns a
 * table with the joined tables' columns, and each call reports failure its own way (update gives
 * false, add gives -1, the remote query throws).
 */
using System.Data;
using DataAccessLibrary;
using Xunit;

public class MySQL_DataAccessTests
{
    [Fact]
    public void GetInfoData_NoRow_GivesTableWithColumns_AndJoinNamesRepeatedGetSuffix()
    {
        var da = new MySQL_DataAccess();
        // "rowid < 0" matches nothing, so only the schema comes back; both tables have device_id,
        // so the second copy is expected as device_id1.
        DataTable dt = da.GetInfoData("SELECT * FROM av_status_log AS A LEFT JOIN privilege_device AS B ON A.device_id = B.device_id WHERE A.rowid < 0").Tables[0];
        Assert.Empty(dt.Rows);
        Assert.True(dt.Columns.Contains("rowid"));
        Assert.True(dt.Columns.Contains("device_id1"));
    }

    [Fact]
    public void Errors_UpdateFalse_AddMinusOne_QueryThrows()
    {
        var da = new MySQL_DataAccess();
        Assert.False(da.UpdateInfoData("UPDATE no_such_table SET x = 1"));
        Assert.Equal(-1, da.AddRemoteInfoData("INSERT INTO no_such_table VALUES (1)", "127.0.0.1"));
        Assert.ThrowsAny<System.Exception>(() => da.GetRemoteInfoData("SELECT * FROM no_such_table", "127.0.0.1", "3306"));
    }
}
