// Example use of Dornerel.SDK.Utility: a tick price, an MD5, a net number (NetNo.xml beside this
// program), a query through DBHelper and a service-center call.
//   mono Utility.exe [SERVICE_URL] [SQL_CONNECTION_STRING]
using System;
using System.Data;
using Dornerel.SDK.Utility;

namespace Utility
{
    static class Program
    {
        /// <summary>
        /// Reads an optional service URL and SQL connection string from the arguments, then runs
        /// each helper once and prints what it returns.
        /// </summary>
        static void Main(string[] args)
        {
            string strServiceUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/QueryService.aspx";
            string strSqlConn = args.Length > 1 ? args[1] : "Data Source=127.0.0.1,14330;Initial Catalog=APPUSERS;User ID=sa;Password=Dornerel-Sa1";
            // One error string is passed by ref to both the MD5 call and the query, so either call
            // can write into it.
            string strErr = "";

            Console.WriteLine("TXO 9.98 up 3 ticks: {0}", TickHelper.GetSymbolPrice("1", 9.98m, TickHelper.Side.Increase, 3));
            Console.WriteLine("MD5 of \"dornerel\": {0}", EncodeHelper.getMD5EncodeString("dornerel", ref strErr));
            Console.WriteLine("net number: {0}", NetNoHelper.GetNetNo());

            DataTable dt = DBHelper.QueryData("example", "SELECT FunctionID, GroupID FROM AppRule", strSqlConn, new System.Data.SqlClient.SqlParameter[0], ref strErr);
            // Only the first line of the error text is printed; an empty error prints nothing
            // after the row count.
            Console.WriteLine("AppRule rows: {0} {1}", dt.Rows.Count, strErr.Split('\n')[0]);

            // Only the service-center call is guarded, so an unreachable service prints its
            // exception message instead of ending the program.
            try
            {
                Console.WriteLine("service center: {0}", BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QCURRATE", new string[0]));
            }
            catch (Exception ex)
            {
                Console.WriteLine("service center: {0}", ex.Message);
            }
        }
    }
}
