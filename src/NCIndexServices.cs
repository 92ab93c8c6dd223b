/*
 * Builds and caches a WCF net.tcp client proxy for the INCIndex service, whose address comes from
 * app settings, and adds helpers that log exceptions to the Windows event log and turn DataSets
 * into HTML tables or small result and error DataSets. The NCIndex getter reuses the cached
 * channel until it moves past Opened, then creates a new factory and channel. InitProxy probes
 * that proxy under a non-blocking lock. If the probe throws, it aborts the channel and retries
 * once a second until a call succeeds. The cached proxy is static state shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Data;
using System.Threading;
using System.Diagnostics;

namespace PELNEVAN
{
    #region Client
    public class Communications
    {
        private static INCIndex _NCIndex = null;

        public static INCIndex NCIndex
        {

            get
            {
                // Reaching Closing, Closed or Faulted means the state is past Opened, so the
                // channel is rebuilt. A value assigned through the setter that is not a
                // communication object is always reused.
                if (_NCIndex != null && !(_NCIndex is ICommunicationObject channel && channel.State > CommunicationState.Opened))
                    return _NCIndex;

                NetTcpBinding myBinding = new NetTcpBinding();
                myBinding.Security.Mode = SecurityMode.None;
                myBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                // One-day receive, send and inactivity timeouts let long calls and idle channels
                // live without timing out.
                myBinding.ReceiveTimeout = new TimeSpan(1, 0, 0, 0);
                myBinding.SendTimeout = new TimeSpan(1, 0, 0, 0);
                if (myBinding.ReliableSession != null)
                    myBinding.ReliableSession.InactivityTimeout = new TimeSpan(1, 0, 0, 0);
                // The message size and reader quotas are set to their maximums so large DataSet
                // replies are not rejected.
                myBinding.MaxReceivedMessageSize = System.Int32.MaxValue;

                System.Xml.XmlDictionaryReaderQuotas readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();

                readerQuotas.MaxStringContentLength = System.Int32.MaxValue;
                readerQuotas.MaxDepth = System.Int32.MaxValue;
                readerQuotas.MaxBytesPerRead = System.Int32.MaxValue;
                readerQuotas.MaxNameTableCharCount = System.Int32.MaxValue;
                readerQuotas.MaxArrayLength = System.Int32.MaxValue;
                myBinding.ReaderQuotas = readerQuotas;

                // The factory is not stored anywhere. Only the event handlers below keep a
                // reference to it.
                ChannelFactory<INCIndex> client
                    = new ChannelFactory<INCIndex>(
                        myBinding,
                        System.Configuration.ConfigurationManager.AppSettings["NCTCPLogicURIBase"]
                        );

                // When the channel faults or closes, its factory is aborted. The getter's state
                // check then builds a fresh pair on the next access.
                INCIndex Proxy = client.CreateChannel();
                ((ICommunicationObject)Proxy).Faulted += delegate { client.Abort(); };
                ((ICommunicationObject)Proxy).Closed += delegate { client.Abort(); };
                _NCIndex = Proxy;
                return Proxy;
            }
            set
            {
                _NCIndex = value;
            }
        }

        public static object syncRoot = new object();
        static public void InitProxy()
        {
            bool RetryInit = false;


            // If another thread already holds the lock, the probe is skipped and RetryInit stays
            // false, so this call returns at once.
            if (Monitor.TryEnter(syncRoot))
            {
                try
                {
                    NCIndex.DoNothing();
                }
                catch (Exception ex)
                {
                    StatUtil.HandleException(ex);
                    // Aborting moves the cached channel to Closed, so the NCIndex access in the
                    // retry below builds a new proxy.
                    if (_NCIndex is ICommunicationObject channel)
                        channel.Abort();
                    RetryInit = true;
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }

            // The retry runs outside the lock. A failure waits one second and recurses into
            // InitProxy, which probes again from the start.
            if (RetryInit)
            {
                try
                {

                    NCIndex.GetServiceData(new DataSet());

                }
                catch (Exception ex)
                {
                    StatUtil.HandleException(ex);
                    System.Threading.Thread.Sleep(1000);
                    InitProxy();
                }
            }

        }
    }
    #endregion
    public static class StatUtil
    {
        public static void HandleException(Exception ex)
        {
            try
            {
                // The entry is written under the source "Application Error" with Information type.
                // Any failure while logging is swallowed so callers never see it.
                EventLog.WriteEntry("Application Error","NCError: "+ex.Message+"\r\n"+ex.StackTrace,EventLogEntryType.Information);
            }
            catch (Exception)
            {
            }
        }

        public static string DataTable2htmlTable(DataTable dt)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table style='width:100%;'>");
            sb.Append("<tr>");
            for (int Colindex = 0; Colindex < dt.Columns.Count; Colindex++)
            {
                sb.Append("<th>");
                sb.Append(dt.Columns[Colindex].ColumnName);
                sb.Append("</th>");
            }
            sb.Append("</tr>");
            for (int Rowindex = 0; Rowindex < dt.Rows.Count; Rowindex++)
            {
                // A row is skipped when the first column is named "Name" and holds "Top". Striping
                // uses the original row index, so after a skip two rows can share a class. For
                // example, if row 1 is skipped, rows 0 and 2 are both "even".
                if (dt.Columns[0].ColumnName == "Name" && dt.Rows[Rowindex][0].ToString() == "Top")
                {
                    continue;
                }

                string rowClass = (Rowindex % 2 == 0) ? "even" : "odd";
                sb.Append("<tr class='" + rowClass + "'>");
                for (int Colindex = 0; Colindex < dt.Columns.Count; Colindex++)
                {
                    sb.Append("<td>");
                    sb.Append(dt.Rows[Rowindex][Colindex].ToString());
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");



            return sb.ToString();
        }


        /// <summary>
        /// The result has one row per exception in the InnerException chain, outermost first. An
        /// exception wrapping one inner exception yields two rows.
        /// </summary>
        public static DataSet ErrorDataset(Exception ex)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("errors");
            ds.Tables.Add(dt);
            dt.Columns.Add("error");
            dt.Columns.Add("Call Stack");
            dt.Rows.Add(ex.Message,ex.StackTrace);
            while (ex.InnerException != null)
            {
                ex=ex.InnerException;
                dt.Rows.Add(ex.Message, ex.StackTrace);
            }
            return ds;
        }

        public static DataSet OKDataset()
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("value");
            dt.TableName = "Result";
            dt.Rows.Add("OK", "OK");
            ds.Tables.Add(dt);

            return ds;
        }


        /// <summary>
        /// Each table's HTML is appended with no separator between tables, so an empty DataSet
        /// gives an empty string.
        /// </summary>
        public static string DataSet2htmlTable(DataSet ds)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataTable dt in ds.Tables)
            {
                sb.Append(DataTable2htmlTable(dt));
            }
            return sb.ToString();
        }

    }

    #region Server
    /// <summary>
    /// InitProxy uses DoNothing as a cheap liveness probe and GetServiceData as its retry call.
    /// </summary>
    [ServiceContract]
    public interface INCIndex
    {
        [OperationContract]
        DataSet GetServiceData(DataSet param);
        [OperationContract]
        void DoNothing();
    }



    #endregion
}
