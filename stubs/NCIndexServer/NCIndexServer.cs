// Stand-in for the NC Index server, which is not part of this code: it serves INCIndex over net.tcp
// at the app setting NCTCPLogicURIBase so that the client can be run. GetServiceData answers with the DataSet it was sent.
using System;
using System.Configuration;
using System.Data;
using System.ServiceModel;
using System.Threading;

namespace PELNEVAN
{
    public class NCIndexServer : INCIndex
    {
        public DataSet GetServiceData(DataSet param)
        {
            return param;
        }

        public void DoNothing()
        {
        }

        public static ServiceHost Open()
        {
            ServiceHost host = new ServiceHost(typeof(NCIndexServer));
            host.AddServiceEndpoint(typeof(INCIndex), new NetTcpBinding(SecurityMode.None),
                ConfigurationManager.AppSettings["NCTCPLogicURIBase"]);
            host.Open();
            return host;
        }

        static void Main()
        {
            Open();
            Console.WriteLine("NC Index stand-in listening on " + ConfigurationManager.AppSettings["NCTCPLogicURIBase"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
