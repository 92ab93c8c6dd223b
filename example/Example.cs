using System;
using System.Data;

namespace PELNEVAN
{
    // Sends a table of names, one row an argument, to the NC Index service and prints its answer as HTML.
    class Example
    {
        static void Main(string[] args)
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            // An argument "Top" is left out of the printed table, since this column is named
            // "Name".
            dt.Columns.Add("Name");
            foreach (string arg in args)
                dt.Rows.Add(arg);

            Communications.InitProxy();
            Console.WriteLine(StatUtil.DataSet2htmlTable(Communications.NCIndex.GetServiceData(ds)));
        }
    }
}
