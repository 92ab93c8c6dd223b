/*
 * Checks StatUtil's DataSet helpers by comparing exact HTML and table shapes, and reads
 * HandleException's event log entry back from a local Mono store.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PELNEVAN;
using Xunit;

public class StatUtilTests
{
    [Fact]
    public void DataSetRendersEachTableAndDropsTopOnlyUnderName()
    {
        DataSet ds = new DataSet();
        DataTable names = ds.Tables.Add();
        names.Columns.Add("Name");
        names.Columns.Add("Kind");
        names.Rows.Add("Top", "x");
        names.Rows.Add("a", "Top");
        names.Rows.Add("b", "y");
        DataTable other = ds.Tables.Add();
        other.Columns.Add("Id");
        other.Rows.Add("Top");

        // Row classes follow each row's original index, with index 0 'even': 'a' at index 1 is
        // 'odd' although it renders first once 'Top' is dropped, while 'Top' under Kind or in the
        // second table stays.
        Assert.Equal("<table style='width:100%;'><tr><th>Name</th><th>Kind</th></tr>"
            + "<tr class='odd'><td>a</td><td>Top</td></tr><tr class='even'><td>b</td><td>y</td></tr></table>"
            + "<table style='width:100%;'><tr><th>Id</th></tr><tr class='even'><td>Top</td></tr></table>",
            StatUtil.DataSet2htmlTable(ds));
    }

    [Fact]
    public void ErrorDatasetListsOuterThenInner()
    {
        DataTable dt = StatUtil.ErrorDataset(new Exception("outer", new Exception("inner"))).Tables["errors"];

        Assert.Equal(new[] { "error", "Call Stack" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // One row per exception in the InnerException chain, outermost first.
        Assert.Equal(new[] { "outer", "inner" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["error"]));
    }

    [Fact]
    public void OKDatasetIsResultOK()
    {
        DataSet ds = StatUtil.OKDataset();

        Assert.NotNull(ds.Tables["Result"]);
        // The OK DataSet's single row sits at index 0, so it renders with class 'even' under the
        // columns name and value.
        Assert.Equal("<table style='width:100%;'><tr><th>name</th><th>value</th></tr>"
            + "<tr class='even'><td>OK</td><td>OK</td></tr></table>", StatUtil.DataSet2htmlTable(ds));
    }

    [Fact]
    public void HandleExceptionWritesToEventLog()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Points Mono's EventLog at a local file store in a fresh directory, so entries from
        // earlier runs cannot satisfy the assertion below.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);

        StatUtil.HandleException(new Exception("disk full"));

        Assert.Contains(new EventLog("Application").Entries.Cast<EventLogEntry>(),
            e => e.Source == "Application Error" && e.Message.StartsWith("NCError: disk full"));
    }
}
