using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PELNEVAN;
using Xunit;

public class CommunicationsTests
{
    [Fact]
    public void GetServiceDataCarriesDataSetThereAndBack()
    {
        ServiceHost host = NCIndexServer.Open();
        try
        {
            // InitProxy runs on its own thread so that a hang fails the bounded Join instead of
            // stalling the test run.
            Thread init = new Thread(Communications.InitProxy);
            init.Start();
            Assert.True(init.Join(10000));
            Assert.Same(Communications.NCIndex, Communications.NCIndex);
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add("Name");
            dt.Rows.Add("a");
            dt.Rows.Add("b");

            DataSet answer = Communications.NCIndex.GetServiceData(ds);

            Assert.Equal(new[] { "a", "b" }, answer.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
        }
        finally
        {
            host.Close();
        }
    }

    [Fact]
    public void InitProxyRetriesUntilServiceIsUp()
    {
        ServiceHost host = NCIndexServer.Open();
        Communications.NCIndex.DoNothing();
        host.Close();
        Thread init = new Thread(Communications.InitProxy);
        init.Start();
        // False here means InitProxy is still waiting 1.5 seconds after the host closed; reopening
        // below must let it finish.
        Assert.False(init.Join(1500));

        host = NCIndexServer.Open();
        try
        {
            Assert.True(init.Join(10000));
        }
        finally
        {
            host.Close();
        }
    }
}
