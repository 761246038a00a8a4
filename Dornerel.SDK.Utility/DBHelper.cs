/*
 * Runs SQL Server commands against caller-supplied connection strings and reports failures through
 * a ref error string rather than by throwing. Each public method opens its own SqlConnection and
 * runs one command or a list of them, then closes the connection in finally. On SqlException it
 * writes the exception text into sErrorMessage, raises a DornerelLogger alert with a code from
 * getEMSErrorCode, and logs to DBLogger. Overloads taking FunctionId and UserDesc call
 * LogUserBehaviour after a successful command, which writes an audit row to a separate
 * BehaviourLog database. IsTradeDay is built on the parameterized QueryData, whose log text comes
 * from GetSqlCmdStringWithParam.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using Dornerel.SDK.Logging;
using log4net;
using System.Configuration;

namespace Dornerel.SDK.Utility
{
    /// <summary>
    /// DBHelper
    /// </summary>
    public class DBHelper
    {
        /// <summary>
        /// Created once, when the type is first used, under the logger name "DBLogger". Every
        /// method that writes database Info or Error lines shares it, so they all end up in one
        /// log.
        /// </summary>
        private static ILog DBLogger = DornerelLogger.GetLogger("DBLogger");

        /// <summary>
        /// MarketType
        /// </summary>
        public enum MarketType : int
        {
            /// <summary>
            /// In the shown code only IsTradeDay reads this enum, and it tests only for Future and
            /// ForeignFuture. None, Stock and Emerging all follow the same-day rule there.
            /// </summary>
            None = 0,
            Stock = 1,
            Emerging = 2,
            Future = 3,
            ForeignFuture = 4,
        }

        /// <summary>
        /// Transaction
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="arrayList">arraylist</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        public static void Transaction(string UserId,System.Collections.ArrayList arrayList,string SqlConn, ref string sErrorMessage)
        {
            // Runs every non-blank entry of arrayList, in list order, on one connection inside one
            // SqlTransaction. Either all of them commit, or the first exception rolls all of them
            // back. Nothing is returned, and sErrorMessage is written only in the catch block, so
            // a caller that passes an empty string can detect failure by testing it afterwards.
            // Example: with ["UPDATE A ...", "  ", "DELETE B ..."], the UPDATE runs, the
            // whitespace-only entry is skipped, the DELETE runs, and a single Commit follows.
            int lNum = -1;
            // The connection object is created outside the try, but nothing touches the network
            // until Open. A failure in Open is caught below with no transaction to roll back.
            SqlConnection objConn = new SqlConnection(SqlConn);
            // Stays null until BeginTransaction succeeds. The catch block uses that to decide
            // whether there is anything to roll back, so no Rollback is tried if Open or
            // BeginTransaction throws.
            SqlTransaction myTransaction = null;
            string strSqlCmd = "";

            try
            {
                objConn.Open();
                // All commands below run on this one connection and transaction, so each statement
                // sees the uncommitted changes of the statements before it.
                myTransaction = objConn.BeginTransaction();

                // Entries are plain objects converted with ToString, so any element type is
                // accepted. A null element throws NullReferenceException here; the general catch
                // turns that into a rollback of everything run so far.
                for (int i = 0; i < arrayList.Count; i++)
                {
                    // Whitespace-only entries are skipped without running or logging anything. An
                    // empty list still opens the connection and commits an empty transaction.
                    if (arrayList[i].ToString().Trim() != "")
                    {
                        strSqlCmd = arrayList[i].ToString();
                        // Each statement's full text is logged with UserId before it runs, so if
                        // it fails the log already shows which statement was in flight.
                        DBLogger.Info("UserId:" + UserId + "Start SQL Command:" + arrayList[i].ToString());
                        SqlCommand objCmd = new SqlCommand(arrayList[i].ToString(), objConn);
                        // Zero removes the client-side time limit, so long statements inside the
                        // transaction are not cut off by the default 30-second command timeout.
                        objCmd.CommandTimeout = 0;
                        // SqlClient requires a command on a connection with a pending local
                        // transaction to be enlisted in it. Without this assignment,
                        // ExecuteNonQuery throws InvalidOperationException.
                        objCmd.Transaction = myTransaction;      //--SQL Transaction

                        // A server error raises SqlException here and control jumps straight to
                        // the catch block, so later entries never run.
                        lNum = objCmd.ExecuteNonQuery();
                        if (lNum >= -1) // -1: 不回傳筆數的指令(DDL、SET NOCOUNT ON)
                            DBLogger.Info("Successed!");
                        else if (lNum < 0)
                        {
                            Exception objException = new Exception();
                            throw objException;
                        }
                    }
                }
                // Reached only after every entry ran without an exception. This is the single
                // point where the batch becomes permanent.
                myTransaction.Commit();
            }
            catch (Exception ex)
            {
                // Rolls back every statement already run in this call, including the ones that
                // succeeded before the failing one.
                if (myTransaction != null)
                    myTransaction.Rollback();

                // Only an exception whose exact type is SqlException supplies a server error
                // number; any other exception keeps 0. Example: a SqlException with Number 156
                // maps to "1002", while a NullReferenceException from a null entry leaves 0, which
                // maps to "9999".
                int iErrNo = 0;
                if (ex.GetType() == typeof(System.Data.SqlClient.SqlException))
                    iErrNo = ((SqlException)ex).Number;

                // The full exception text, stack trace included, replaces whatever the caller
                // passed in. The exception is not rethrown, so sErrorMessage is the only failure
                // signal.
                sErrorMessage = ex.ToString();
                // The alert receives the mapped code, the exception text and its stack trace, in
                // that order.
                DornerelLogger.Alert(getEMSErrorCode(iErrNo), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally 
            {
                // Close and Dispose run only when the connection actually reached the Open state.
                // Setting the local to null has no effect outside this method.
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                    objConn.Dispose();
                    objConn = null;
                }
            }
        }

        /// <summary>
        /// QueryData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        [Obsolete("舊版QueryData,會將EMS設定變更")]
        public static DataTable QueryData(string UserId, string SqlCmd, string SqlConn,string SysName, string SubSysName, ref string sErrorMessage)
        {
            // The returned table is empty, never null, when the statement is rejected or fails.
            // Callers cannot tell an empty result from an error without checking sErrorMessage.
            DataTable RetDataTable=new DataTable();
            // Called before the statement check, so DornerelLogger receives the system and
            // subsystem names on every call, including rejected ones.
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            // Only the first six characters after trimming are compared, ignoring case: "  select
            // * from T" passes, while "WITH x AS (...) SELECT ..." is rejected. The check sits
            // outside any try, so a null SqlCmd, or one shorter than six characters after
            // trimming, throws to the caller instead of setting sErrorMessage.
            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "SELECT")
            {
                // A rejected statement never creates a connection. The message is logged, but no
                // alert is raised.
                sErrorMessage = "Fail: Query Statement does not start with SELECT!!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                // The connection is never opened explicitly here. SqlDataAdapter.Fill opens a
                // closed connection itself and closes it again when done, so the Close in finally
                // normally finds it already closed.
                SqlConnection objConn = new SqlConnection(SqlConn);
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                try
                {
                    DBLogger.Info("UserId:" + UserId + " " + "QueryData:" + objCmd.CommandText);
                    SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                    // Fill builds the table's columns from the schema of the first result set and
                    // appends its rows to RetDataTable.
                    objDA.Fill(RetDataTable);
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught. Other exceptions from Fill, such as
                    // InvalidOperationException, reach the caller after finally has run.
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            // Close has its own try so that a failure while closing goes through
                            // the same alert and log path without discarding the rows already
                            // loaded. It overwrites any earlier sErrorMessage.
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(ex.ToString());
                        }
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// QueryData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        [Obsolete("舊版QueryData,會將EMS設定變更")]
        public static DataTable QueryData(string UserId, string SqlCmd, string SqlConn,string SysName,string SubSysName,int FunctionId,XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Same flow as the obsolete QueryData above, plus one audit row in UserBehaviourLog
            // when the query succeeds.
            DataTable RetDataTable = new DataTable();
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "SELECT")
            {
                sErrorMessage = "Fail: Query Statement does not start with SELECT!!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                try
                {
                    DBLogger.Info("UserId:" + UserId + " " + "QueryData:" + objCmd.CommandText);
                    SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                    objDA.Fill(RetDataTable);

                    // The behaviour record is written only after Fill returns, so failed or
                    // rejected queries leave no audit entry. It uses its own connection to the
                    // BehaviourLog database and cannot change RetDataTable.
                    LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(ex.ToString());
                        }
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// QueryData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        [Obsolete("舊版QueryData,無防止SQL Injection")]
        public static DataTable QueryData(string UserId, string SqlCmd, string SqlConn, ref string sErrorMessage)
        {
            // Same validation and Fill steps as the overloads above, but no system name is handed
            // to DornerelLogger.
            DataTable RetDataTable = new DataTable();

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "SELECT")
            {
                sErrorMessage = "Fail: Query Statement does not start with SELECT!!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                try
                {
                    // The statement text is logged before running. With no parameters, the command
                    // text is exactly the SQL sent to the server.
                    DBLogger.Info("UserId:" + UserId + " " + "QueryData:" + objCmd.CommandText);
                    SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                    objDA.Fill(RetDataTable);
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(ex.ToString());
                        }
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// QueryData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        public static DataTable QueryData(string UserId, string SqlCmd, string SqlConn, int FunctionId, XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Query with an audit row: validates the SELECT prefix, fills the table, then records
            // the call. Unlike the obsolete form, it does not call DornerelLogger.SetSysInfo.
            DataTable RetDataTable = new DataTable();

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "SELECT")
            {
                sErrorMessage = "Fail: Query Statement does not start with SELECT!!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                try
                {
                    DBLogger.Info("UserId:" + UserId + " " + "QueryData:" + objCmd.CommandText);
                    SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                    objDA.Fill(RetDataTable);

                    // LogUserBehaviour receives the raw statement text and the UserDesc document,
                    // which it stores as InnerXml, or as an empty string when UserDesc is null.
                    LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(ex.ToString());
                        }
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// QueryData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="arrayList">arrayList</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        public static DataTable QueryData(string UserId, System.Collections.ArrayList arrayList, string SqlConn, ref string sErrorMessage)
        {
            // Runs a batch on one open connection without a transaction. Every entry but the last
            // goes through ExecuteNonQuery, and the last entry fills the returned table. Because
            // the session is shared, #temp tables or SET options created by earlier entries are
            // visible to the final query. Example: ["CREATE TABLE #t(...)", "INSERT INTO #t ...",
            // "SELECT * FROM #t"] runs two non-queries and returns the rows of the SELECT.
            DataTable RetDataTable = new DataTable();

            int lNum = -1;
            SqlConnection objConn = new SqlConnection(SqlConn);
            string strSqlCmd = "";

            try
            {
                // Opened explicitly so the session stays alive across entries. Fill leaves a
                // connection it found open still open, instead of closing it between steps.
                objConn.Open();

                for (int i = 0; i < arrayList.Count; i++)
                {
                    // The last entry is chosen by position, not content. It is not tested for
                    // blankness, is not logged, and runs with the default command timeout. A
                    // one-entry list runs that entry directly as the query, and an empty list
                    // skips the loop.
                    if (i == arrayList.Count - 1)
                    {
                        SqlCommand objCmd = new SqlCommand(arrayList[i].ToString(), objConn);
                        SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                        objDA.Fill(RetDataTable);
                    }
                    else if (arrayList[i].ToString().Trim() != "")
                    {
                        strSqlCmd = arrayList[i].ToString();
                        DBLogger.Info("UserId:" + UserId + "Start SQL Command:" + arrayList[i].ToString());
                        SqlCommand objCmd = new SqlCommand(arrayList[i].ToString(), objConn);
                        // Earlier entries run with no time limit, unlike the final query.
                        objCmd.CommandTimeout = 0;

                        lNum = objCmd.ExecuteNonQuery();
                        if (lNum >= -1) // -1: 不回傳筆數的指令(DDL、SET NOCOUNT ON)
                            DBLogger.Info("Successed!");
                        else if (lNum < 0)
                        {
                            Exception objException = new Exception();
                            throw objException;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // There is no rollback here, so entries that ran before the failure stay applied.
                // Every exception type is caught, so the caller always gets a table back, empty
                // when the failure came before the last entry.
                int iErrNo = 0;
                if (ex.GetType() == typeof(System.Data.SqlClient.SqlException))
                    iErrNo = ((SqlException)ex).Number;

                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(iErrNo), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                // The connection is closed and disposed only when Open succeeded.
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                    objConn.Dispose();
                    objConn = null;
                }
            }
            // An empty arrayList returns an empty table and leaves sErrorMessage untouched,
            // because the loop body never runs.
            return RetDataTable;
        }

        /// <summary>
        /// QueryData with Param
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="Param">SqlParameter[]</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        public static DataTable QueryData(string UserId, string SqlCmd, string SqlConn, SqlParameter[] Param, ref string sErrorMessage)
        {
            // Parameterized query: values are bound as SqlParameter objects on the command instead
            // of being written into SqlCmd, and the SELECT prefix rule still applies.
            DataTable RetDataTable = new DataTable();

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "SELECT")
            {
                // Unlike the other overloads, this rejection message appends the offending SQL
                // text after its fixed prefix.
                sErrorMessage = "'[Fail]: Query Statement does not start with SELECT!!" + SqlCmd;
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                try
                {
                    // Zero removes the command timeout, so long parameterized queries are not cut
                    // off after the default 30 seconds.
                    objCmd.CommandTimeout = 0;
                    // Parameters are copied in order until the first null slot, so a caller may
                    // over-allocate the array. Example: a length-5 array holding two parameters
                    // followed by nulls adds two. Anything after a null is ignored. A null Param
                    // array throws NullReferenceException, which the SqlException catch does not
                    // handle.
                    for (int i = 0; i < Param.Length; i++)
                    {
                        if (Param[i] == null)
                            break;
                        // ADO.NET throws ArgumentException when a SqlParameter already contained
                        // by another command's collection is added. This command's collection is
                        // never cleared, so build new parameter objects for each call.
                        objCmd.Parameters.Add(Param[i]);
                    }

                    SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                    objDA.Fill(RetDataTable);
                    // Logged after Fill, with parameter values written into the text for
                    // readability only. A failing query gets an error entry but no Info line.
                    DBLogger.Info("UserId:" + UserId + " " + "QueryData:" + GetSqlCmdStringWithParam(objCmd));
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// InsertData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>int</returns>
        [Obsolete("舊版InertData,會將EMS設定變更")]
        public static int InsertData(string UserId, string SqlCmd, string SqlConn, string SysName, string SubSysName, ref string sErrorMessage)
        {
            // RetInt stays -1 when the statement is rejected or a SqlException occurs. A statement
            // run under SET NOCOUNT ON also returns -1, so only sErrorMessage separates success
            // from failure.
            int RetInt = -1;
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            // Same prefix rule as the query methods, but for INSERT. A statement starting with a
            // comment or a WITH clause is rejected.
            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "INSERT")
            {
                sErrorMessage = "Fail: INSERT Statement does not start with INSERT!";
                // This overload reports its rejection through DornerelLogger.Logger rather than
                // DBLogger, so the message lands in a different log from the other rejections.
                DornerelLogger.Logger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    // The non-query methods open the connection explicitly because
                    // ExecuteNonQuery, unlike Fill, throws InvalidOperationException on a closed
                    // connection.
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    DBLogger.Info("UserId:" + UserId + " " + "InsertData:" + objCmd.CommandText);
                    // The affected-row count goes straight back to the caller. Example: an INSERT
                    // ... SELECT that copies three rows returns 3.
                    RetInt = objCmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// InsertData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>int</returns>
        [Obsolete("舊版InertData,會將EMS設定變更")]
        public static int InsertData(string UserId,string SqlCmd, string SqlConn,string SysName,string SubSysName,int FunctionId,XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Same as the obsolete InsertData above, but it also writes an audit row after a
            // successful insert and logs its rejection through DBLogger.
            int RetInt = -1;
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "INSERT")
            {
                sErrorMessage = "Fail: INSERT Statement does not start with INSERT!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    DBLogger.Info("UserId:" + UserId + " " + "InsertData:" + objCmd.CommandText);
                    RetInt = objCmd.ExecuteNonQuery();

                    // The audit row is written on a second connection while the main one is still
                    // open. The insert has already autocommitted, so a failed audit insert, which
                    // LogUserBehaviour swallows, does not undo it.
                    LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// InsertData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>int</returns>
        [Obsolete("舊版QueryData,無防止SQL Injection")]
        public static int InsertData(string UserId, string SqlCmd, string SqlConn, ref string sErrorMessage)
        {
            // Plain INSERT with no audit row and no system name: validate the prefix, open,
            // execute, return the count.
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "INSERT")
            {
                sErrorMessage = "Fail: INSERT Statement does not start with INSERT!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    // The logged text is exactly the statement sent, since no parameters are
                    // involved.
                    DBLogger.Info("UserId:" + UserId + " " + "InsertData:" + objCmd.CommandText);
                    RetInt = objCmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// InsertData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>int</returns>
        public static int InsertData(string UserId, string SqlCmd, string SqlConn, int FunctionId, XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Returns the INSERT's affected-row count and then records the call in
            // UserBehaviourLog. A result of -1 with sErrorMessage filled means the statement was
            // rejected or failed.
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "INSERT")
            {
                sErrorMessage = "Fail: INSERT Statement does not start with INSERT!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    DBLogger.Info("UserId:" + UserId + " " + "InsertData:" + objCmd.CommandText);
                    RetInt = objCmd.ExecuteNonQuery();

                    // Reached only when ExecuteNonQuery did not throw, so an insert that affects
                    // zero rows is still audited.
                    LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// InsertData with Param
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="Param">SqlParameter[]</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>int</returns>
        public static int InsertData(string UserId, string SqlCmd, string SqlConn, SqlParameter[] Param, ref string sErrorMessage)
        {
            // Parameterized insert. The statement must still begin with INSERT, and values come
            // only from Param.
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "INSERT")
            {
                sErrorMessage = "Fail: INSERT Statement does not start with INSERT!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    // Parameters are bound up to the first null entry, the same rule as the
                    // parameterized QueryData. No CommandTimeout is set here, so the default 30
                    // seconds applies, unlike in the parameterized UpdateData and DeleteData.
                    for (int i = 0; i < Param.Length; i++)
                    {
                        if (Param[i] == null)
                            break;
                        objCmd.Parameters.Add(Param[i]);
                    }

                    RetInt = objCmd.ExecuteNonQuery();
                    // Written only after a successful execution, showing the statement with values
                    // substituted by GetSqlCmdStringWithParam.
                    DBLogger.Info("UserId:" + UserId + " " + "INSERT:" + GetSqlCmdStringWithParam(objCmd));
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// UpdateData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        [Obsolete("舊版UpdateData,會將EMS設定變更")]
        public static int UpdateData(string UserId, string SqlCmd, string SqlConn,string SysName, string SubSysName, ref string sErrorMessage)
        {
            // Obsolete update: calls DornerelLogger.SetSysInfo, validates the UPDATE prefix, and
            // returns the affected-row count or -1.
            int RetInt = -1;
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            // A rejected statement returns early instead of using an else branch. The effect is
            // the same as in the other methods: no connection is created and -1 is returned.
            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "UPDATE")
            {
                sErrorMessage = "Fail: Update Statement does not start with UPDATE!";
                DBLogger.Error(sErrorMessage);
                return RetInt;
            }

            SqlConnection objConn = new SqlConnection(SqlConn);

            try
            {
                objConn.Open();
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                DBLogger.Info("UserId:" + UserId + " " + "UpdateData:" + objCmd.CommandText);
                // An UPDATE whose WHERE clause matches no rows returns 0. That counts as success
                // and leaves sErrorMessage empty.
                RetInt = objCmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// UpdateData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        [Obsolete("舊版UpdateData,會將EMS設定變更")]
        public static int UpdateData(string UserId, string SqlCmd, string SqlConn, string SysName, string SubSysName,int FunctionId,XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Same steps as the obsolete UpdateData above, followed by an audit row when the
            // update succeeds.
            int RetInt = -1;
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "UPDATE")
            {
                sErrorMessage = "Fail: Update Statement does not start with UPDATE!";
                DBLogger.Error(sErrorMessage);
                return RetInt;
            }

            SqlConnection objConn = new SqlConnection(SqlConn);

            try
            {
                objConn.Open();
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                DBLogger.Info("UserId:" + UserId + " " + "UpdateData:" + objCmd.CommandText);
                RetInt = objCmd.ExecuteNonQuery();

                // The audit runs only when the UPDATE did not throw, so a zero-row update is still
                // recorded.
                LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// UpdateData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        [Obsolete("舊版QueryData,無防止SQL Injection")]
        public static int UpdateData(string UserId, string SqlCmd, string SqlConn, ref string sErrorMessage)
        {
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "UPDATE")
            {
                sErrorMessage = "Fail: Update Statement does not start with UPDATE!";
                DBLogger.Error(sErrorMessage);
                return RetInt;
            }

            // Each call opens a fresh SqlConnection, which draws on the connection pool when
            // pooling is enabled in SqlConn, as it is by default.
            SqlConnection objConn = new SqlConnection(SqlConn);

            try
            {
                objConn.Open();
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                DBLogger.Info("UserId:" + UserId + " " + "UpdateData:" + objCmd.CommandText);
                RetInt = objCmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// UpdateData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        public static int UpdateData(string UserId, string SqlCmd, string SqlConn, int FunctionId, XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Update with an audit row: validates the prefix, executes, records UserId,
            // FunctionId, the SQL text and UserDesc, and returns the row count.
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "UPDATE")
            {
                sErrorMessage = "Fail: Update Statement does not start with UPDATE!";
                DBLogger.Error(sErrorMessage);
                return RetInt;
            }

            SqlConnection objConn = new SqlConnection(SqlConn);

            try
            {
                objConn.Open();
                SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                DBLogger.Info("UserId:" + UserId + " " + "UpdateData:" + objCmd.CommandText);
                RetInt = objCmd.ExecuteNonQuery();

                // FunctionId is stored exactly as given, with no check on its value.
                LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// UpdateData with Param
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="Param">SqlParameter[]</param> 
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        public static int UpdateData(string UserId, string SqlCmd, string SqlConn, SqlParameter[] Param, ref string sErrorMessage)
        {
            // Parameterized update with the same prefix rule and null-terminated parameter array
            // as the other parameterized helpers.
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "UPDATE")
            {
                sErrorMessage = "Fail: Update Statement does not start with UPDATE!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
                    // Zero disables the command timeout, so a long-running update waits on the
                    // server without a client-side limit.
                    objCmd.CommandTimeout = 0;
                    for (int i = 0; i < Param.Length; i++)
                    {
                        if (Param[i] == null)
                            break;
                        objCmd.Parameters.Add(Param[i]);
                    }

                    RetInt = objCmd.ExecuteNonQuery();
                    // Logged only after success. The substituted text is for reading, not
                    // execution.
                    DBLogger.Info("UserId:" + UserId + " " + "UpdateData:" + GetSqlCmdStringWithParam(objCmd));
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// DeleteData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        [Obsolete("舊版DeleteData,會將EMS設定變更")]
        public static int DeleteData(string UserId, string SqlCmd, string SqlConn,string SysName, string SubSysName, ref string sErrorMessage)
        {
            // Obsolete delete: calls DornerelLogger.SetSysInfo, requires the DELETE prefix, and
            // returns the number of rows removed or -1.
            int RetInt = -1;
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            // Only the prefix is tested. The rest of the statement, including its WHERE clause,
            // goes to the server unchanged.
            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "DELETE")
            {
                sErrorMessage = "Fail: DELETE Statement does not start with DELETE!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    DBLogger.Info("UserId:" + UserId + " " + "DeleteData:" + objCmd.CommandText);
                    // The count of removed rows is returned. Example: deleting two matching rows
                    // returns 2.
                    RetInt = objCmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// DeleteData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        [Obsolete("舊版DeleteData,會將EMS設定變更")]
        public static int DeleteData(string UserId, string SqlCmd, string SqlConn,string SysName,string SubSysName,int FunctionId,XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Same as the obsolete DeleteData above, with an audit row written after a successful
            // delete.
            int RetInt = -1;
            DornerelLogger.SetSysInfo(SysName, SubSysName);

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "DELETE")
            {
                sErrorMessage = "Fail: DELETE Statement does not start with DELETE!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    DBLogger.Info("UserId:" + UserId + " " + "DeleteData:" + objCmd.CommandText);
                    RetInt = objCmd.ExecuteNonQuery();

                    // The audit row records the full DELETE text given by the caller.
                    LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// DeleteData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        [Obsolete("舊版QueryData,無防止SQL Injection")]
        public static int DeleteData(string UserId, string SqlCmd, string SqlConn, ref string sErrorMessage)
        {
            // Plain DELETE with no audit row and no system name.
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "DELETE")
            {
                sErrorMessage = "Fail: DELETE Statement does not start with DELETE!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    // The logged text is exactly the statement that runs.
                    DBLogger.Info("UserId:" + UserId + " " + "DeleteData:" + objCmd.CommandText);
                    RetInt = objCmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// DeleteData with User Action Log
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        public static int DeleteData(string UserId, string SqlCmd, string SqlConn, int FunctionId, XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Delete with an audit row. The return value and error signalling match the other
            // non-query helpers.
            int RetInt = -1;

            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "DELETE")
            {
                sErrorMessage = "Fail: DELETE Statement does not start with DELETE!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);

                    DBLogger.Info("UserId:" + UserId + " " + "DeleteData:" + objCmd.CommandText);
                    RetInt = objCmd.ExecuteNonQuery();

                    // Runs only after the delete did not throw. Audit failures are swallowed
                    // inside LogUserBehaviour.
                    LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// DeleteData with Param
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Sql Statement</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="Param">SqlParameter[]</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        public static int DeleteData(string UserId, string SqlCmd, string SqlConn, SqlParameter[] Param, ref string sErrorMessage)
        {
            // Parameterized delete: DELETE prefix required, parameters bound up to the first null,
            // no command timeout.
            int RetInt = -1;
            if (SqlCmd.Trim().Substring(0, 6).ToUpper() != "DELETE")
            {
                // This message is worded differently from the other DeleteData rejections, so log
                // searches need to match both forms.
                sErrorMessage = "Fail: DeleteData Statement does not start with Delete!";
                DBLogger.Error(sErrorMessage);
            }
            else
            {
                SqlConnection objConn = new SqlConnection(SqlConn);

                try
                {
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
                    // Zero removes the command time limit, as in the parameterized update.
                    objCmd.CommandTimeout = 0;
                    for (int i = 0; i < Param.Length; i++)
                    {
                        if (Param[i] == null)
                            break;
                        objCmd.Parameters.Add(Param[i]);
                    }

                    RetInt = objCmd.ExecuteNonQuery();
                    // Written after success only, with parameter values inlined for the log.
                    DBLogger.Info("UserId:" + UserId + " " + "DELETE:" + GetSqlCmdStringWithParam(objCmd));
                }
                catch (SqlException ex)
                {
                    sErrorMessage = ex.ToString();
                    DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                    DBLogger.Error(sErrorMessage);
                }
                finally
                {
                    if (objConn != null)
                    {
                        try
                        {
                            objConn.Close();
                        }
                        catch (SqlException ex)
                        {
                            sErrorMessage = ex.ToString();
                            DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                            DBLogger.Error(sErrorMessage);
                        }
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// ExecProcData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        [Obsolete("舊版ExecProcData")]
        public static DataTable ExecProcData(string UserId,string SqlCmd, string SqlConn,string[] ParamsName, string[] ParamsValue,string SysName,string SubSysName, ref string sErrorMessage)
        {
            // Calls a stored procedure and returns its first result set as a table. SysName and
            // SubSysName are accepted but not read in this body.
            DataTable RetDataTable = new DataTable();
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            // With CommandType.StoredProcedure, SqlCmd is a procedure name rather than SQL text,
            // so no prefix check applies to the procedure helpers.
            objCmd.CommandType = CommandType.StoredProcedure;

            // Checked after the connection and command objects exist but before any database work.
            // On a mismatch the method returns null, not an empty table, and nothing is logged or
            // alerted. A null ParamsName or ParamsValue throws NullReferenceException here,
            // outside the try.
            if (ParamsName.Length!=ParamsValue.Length)
            {
                sErrorMessage="Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                return null;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    // Each name gets an "@" prefix, so callers pass bare names. Example:
                    // {"Id","Type"} with {"7","A"} binds @Id to "7" and @Type to "A". The values
                    // are strings, so ADO.NET infers a string parameter type, and SQL Server
                    // converts them to the procedure's declared types where it can.
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                // Only the procedure name is logged, not the parameter values.
                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                // Fill opens and closes the connection itself. Only the procedure's first result
                // set reaches the table.
                objDA.Fill(RetDataTable);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// ExecProc
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>Int</returns>
        [Obsolete("舊版ExecProc")]
        public static int ExecProc(string UserId,string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, string SysName, string SubSysName, ref string sErrorMessage)
        {
            // Executes a stored procedure with no result set. It returns the affected-row count,
            // or -1 on mismatch or SqlException.
            int RetInt = -1;
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                // Returns -1 on mismatch, the same value as a failed call, so sErrorMessage is the
                // reliable signal.
                return -1;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                // Opened only after the parameters are built, so a failure while building them
                // never holds a connection open.
                objConn.Open();
                // For a stored procedure, the result is the total of rows affected by the
                // statements inside it, or -1 when the procedure runs with NOCOUNT on.
                RetInt = objCmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// ExecProcData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <param name="SysName">SysName</param>
        /// <param name="SubSysName">SubSysName</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <returns>DataTable</returns>
        [Obsolete("舊版ExecProcData")]
        public static DataTable ExecProcData(string UserId, string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, string SysName, string SubSysName,int FunctionId,XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Obsolete procedure query that also writes an audit row after a successful Fill.
            DataTable RetDataTable = new DataTable();
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                return null;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(RetDataTable);

                // The audit row stores the procedure name as SqlCmd. ParamsValue is not written to
                // UserBehaviourLog.
                LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// ExecProc
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <param name="SysName">SysName</param>
        /// <param name="SubSysName">SubSysName</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <returns>Int</returns>
        [Obsolete("舊版ExecProc")]
        public static int ExecProc(string UserId,string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, string SysName, string SubSysName, int FunctionId,XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Obsolete procedure execution with an audit row after success. The return value
            // follows the ExecProc rules.
            int RetInt = -1;
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                return -1;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                objConn.Open();
                RetInt = objCmd.ExecuteNonQuery();

                // Audited only after ExecuteNonQuery returns, while the main connection is still
                // open.
                LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// ExecProcData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataTable</returns>
        public static DataTable ExecProcData(string UserId, string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, ref string sErrorMessage)
        {
            // Procedure query without the system-name arguments. It returns null on a name/value
            // count mismatch and an empty table on SqlException.
            DataTable RetDataTable = new DataTable();
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                // Null here, unlike the empty table returned after a SqlException, so callers must
                // handle both.
                return null;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(RetDataTable);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// ExecProc
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>Int</returns>
        public static int ExecProc(string UserId, string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, ref string sErrorMessage)
        {
            // Procedure execution without the system-name arguments. It opens the connection only
            // after the parameters are bound.
            int RetInt = -1;
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                return -1;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                objConn.Open();
                // The affected-row count is returned as it stands. Stored procedures often report
                // -1, which is not an error on its own.
                RetInt = objCmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// ExecProcData
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <returns>DataTable</returns>
        public static DataTable ExecProcData(string UserId, string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, int FunctionId, XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Procedure query with an audit row, without the system-name arguments.
            DataTable RetDataTable = new DataTable();
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                return null;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(RetDataTable);

                // Recorded only when Fill succeeds. The audit text is the procedure name, not a
                // SQL statement.
                LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetDataTable;
        }

        /// <summary>
        /// ExecProc
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="UserDesc">UserDesc</param>
        /// <returns>Int</returns>
        public static int ExecProc(string UserId, string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, int FunctionId, XmlDocument UserDesc, ref string sErrorMessage)
        {
            // Procedure execution with an audit row, without the system-name arguments.
            int RetInt = -1;
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                return -1;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                objConn.Open();
                RetInt = objCmd.ExecuteNonQuery();

                // The audit insert runs on its own connection while this one is still open, so two
                // connections are held briefly.
                LogUserBehaviour(UserId, FunctionId, SqlCmd, UserDesc);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetInt;
        }

        /// <summary>
        /// ExecProc With OutPut Data
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="OutputData">OutputData</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns></returns>
        public static string ExecProcOutPutData(string UserId, string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, string OutputData, ref string sErrorMessage)
        {
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            // The only procedure helper that removes the command timeout.
            objCmd.CommandTimeout = 0;
            objCmd.CommandType = CommandType.StoredProcedure;
            // Stays empty on a mismatch or a SqlException, so an empty return looks the same as a
            // procedure that outputs an empty string.
            string RetString = "";

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                return RetString;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                // Added after the input parameters and named "@" plus OutputData, so callers pass
                // the bare name. It is typed VarChar with size 250.
                SqlParameter objOutPut = objCmd.Parameters.Add("@" + OutputData, System.Data.SqlDbType.VarChar, 250);
                objOutPut.Direction = ParameterDirection.Output;

                objConn.Open();
                objCmd.ExecuteNonQuery();

                // Read after execution because output values are set only once the procedure
                // completes. A NULL output arrives as DBNull.Value, whose ToString is an empty
                // string.
                RetString = objOutPut.Value.ToString();
                // Logged only after success, with the procedure name alone.
                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + SqlCmd);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetString;
        }

        /// <summary>
        /// ExecProcDataSet
        /// </summary>
        /// <param name="UserId">userid</param>
        /// <param name="SqlCmd">Store Procedure Name</param>
        /// <param name="SqlConn">SqlConn Connection String</param>
        /// <param name="ParamsName">Store Procedure Params Name Array</param>
        /// <param name="ParamsValue">Store Procedure Params Value Array</param>
        /// <param name="sErrorMessage">Error Message</param>
        /// <returns>DataSet</returns>
        public static DataSet ExecProcDataSet(string UserId, string SqlCmd, string SqlConn, string[] ParamsName, string[] ParamsValue, ref string sErrorMessage)
        {
            // Procedure call that keeps every result set. It returns null on a name/value count
            // mismatch and a DataSet, possibly with no tables, on SqlException.
            DataSet RetDataSet = new DataSet();
            SqlConnection objConn = new SqlConnection(SqlConn);
            SqlCommand objCmd = new SqlCommand(SqlCmd, objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            if (ParamsName.Length != ParamsValue.Length)
            {
                sErrorMessage = "Stored Procedure Error: Parameter Name and Parameter Value have different amount!!";
                // Null on mismatch, matching the other procedure helpers that return data.
                return null;
            }

            try
            {
                for (int i = 0; i < ParamsValue.Length; i++)
                {
                    objCmd.Parameters.Add(new SqlParameter("@" + ParamsName[i], ParamsValue[i]));
                }

                DBLogger.Info("UserId:" + UserId + " " + "StoredProcedure:" + objCmd.CommandText);
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                // Filling a DataSet keeps each result set as its own table: the first becomes
                // "Table", the second "Table1", and so on.
                objDA.Fill(RetDataSet);
            }
            catch (SqlException ex)
            {
                sErrorMessage = ex.ToString();
                DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                DBLogger.Error(sErrorMessage);
            }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        objConn.Close();
                    }
                    catch (SqlException ex)
                    {
                        sErrorMessage = ex.ToString();
                        DornerelLogger.Alert(getEMSErrorCode(ex.Number), ex.ToString(), ex.StackTrace); //EMS
                        DBLogger.Error(sErrorMessage);
                    }
                }
            }

            return RetDataSet;
        }

        /// <summary>
        /// getEMSErrorCode
        /// </summary>
        /// <param name="sqlErrorNumber"></param>
        /// <returns></returns>
        private static string getEMSErrorCode(int sqlErrorNumber)
        {
            // Maps a SqlException.Number to the string code passed to DornerelLogger.Alert. Only
            // -1, 156 and 208 have their own codes. Every other number, including the 0 that
            // Transaction and the batch QueryData use for non-SQL exceptions, yields "9999".
            // Example: Number 208 returns "1003".
            string RetEMSErrCode = "";
            switch (sqlErrorNumber)
            {
                case -1:    //連線異常
                    RetEMSErrCode = "1000";
                    break;
                case 156:   //SQL關鍵字異常
                    RetEMSErrCode = "1002";
                    break;
                case 208:   //SQL WHERE子句異常
                    RetEMSErrCode = "1003";
                    break;
                default:
                    RetEMSErrCode = "9999";
                    break;
            }

            return RetEMSErrCode;
        }

        /// <summary>
        /// LogUserBehaviour
        /// </summary>
        /// <param name="UserId">UserId</param>
        /// <param name="FunctionId">FunctionId</param>
        /// <param name="SqlCmd">SqlCmd</param>
        /// <param name="BehaviourDesc">BehaviourDesc</param>
        private static void LogUserBehaviour(string UserId, int FunctionId, string SqlCmd, XmlDocument BehaviourDesc)
        {
            // Reads the BehaviourLog entry from the application's connectionStrings configuration
            // on every call. If that entry is missing, the indexer returns null and ToString
            // throws NullReferenceException outside this method's try. The exception then reaches
            // the calling data method, whose catch handles only SqlException.
            string SqlConn = ConfigurationManager.ConnectionStrings["BehaviourLog"].ToString();

            SqlConnection objConn = new SqlConnection(SqlConn);
            // Uses named parameters, so the logged SQL text and XML are stored as data whatever
            // quotes they contain.
            string strSqlCmd = "INSERT INTO UserBehaviourLog(UserId,FucntionId,SqlCmd,BehaviourDesc) VALUES(@UserId,@FunctionId,@SqlCmd,@BehaviourDesc)";
            SqlCommand objCmd = new SqlCommand(strSqlCmd, objConn);
            // AddWithValue infers each type from its value. Nulls are replaced with empty strings
            // because a null value would leave the parameter unsupplied and the INSERT would fail.
            objCmd.Parameters.AddWithValue("@UserId", UserId ?? "");
            objCmd.Parameters.AddWithValue("@FunctionId", FunctionId);
            objCmd.Parameters.AddWithValue("@SqlCmd", SqlCmd ?? "");
            // InnerXml stores the whole document's markup as text. A null document becomes an
            // empty string.
            objCmd.Parameters.AddWithValue("@BehaviourDesc", BehaviourDesc == null ? "" : BehaviourDesc.InnerXml);

            // Any failure, from opening the connection to the insert itself, is swallowed by the
            // empty catch. Auditing never changes the caller's result or sErrorMessage, and it
            // writes nothing to the logs.
            try
            {
                objConn.Open();
                objCmd.ExecuteNonQuery();
            }
            catch { }
            finally
            {
                if (objConn != null)
                {
                    try
                    {
                        // Close failures are ignored too.
                        objConn.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// IsTradeDay
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="SqlConn"></param>
        /// <param name="MType"></param>
        /// <returns></returns>
        public static bool IsTradeDay(string UserId, string SqlConn, MarketType MType)
        {
            // Starts as true, so the day counts as trading unless the HLD rows say otherwise. It
            // also stays true when the rows cannot be found.
            bool ret = true;
            // Read once, so both dates and the hour test below come from the same local-clock
            // instant. Near midnight, a second read could fall on a different day.
            DateTime Now = DateTime.Now;

            // Fetches the HLD rows for today and yesterday in one query through the parameterized
            // QueryData, so that helper's SELECT check and logging apply.
            string sql = @"SELECT HLDDate,HLDState FROM [dbo].[HLD] WHERE HLDDate in( @HLDDate,@HLDDate2)";
            string errMsg = "";

            SqlParameter[] param = new SqlParameter[2];
            // Both dates are passed as yyyyMMdd strings, so HLDDate is matched in that eight-digit
            // text form. AddDays(-1) rolls back across month and year boundaries.
            param[0] = new SqlParameter("@HLDDate", Now.ToString("yyyyMMdd"));
            param[1] = new SqlParameter("@HLDDate2", Now.AddDays(-1).ToString("yyyyMMdd"));

            // A query failure does not throw here. QueryData returns an empty table and fills
            // errMsg, which this method never reads, so the result falls into the not-found branch
            // below.
            DataTable dt = QueryData(UserId, sql, SqlConn, param, ref errMsg);

            // Requires more than one row, normally one for each date. With only today's row
            // present, every rule is skipped and the method returns true after alerting.
            if (dt.Rows.Count > 1)
            {
                // Today stays a trading day only when its HLDState is exactly "N", compared
                // case-sensitively and without trimming. Any other state sets the result to false.
                if (!dt.Select("HLDDate=" + Now.ToString("yyyyMMdd"))[0]["HLDState"].ToString().Equals("N"))
                    ret = false;

                // Before 05:00 local time, these two market types take the previous day's state,
                // overriding the today check in both directions. Example: at 03:00, with today
                // marked "X" and yesterday "N", the first check gives false and this branch flips
                // it to true. At 06:00 the same data stays false.
                if ((MType == MarketType.Future) || (MType == MarketType.ForeignFuture))  // 期貨交易時段是另一天
                {
                    if (dt.Select("HLDDate=" + Now.AddDays(-1).ToString("yyyyMMdd"))[0]["HLDState"].ToString().Equals("N")
                        && (Now.Hour < 5))
                        ret = true;
                    else if (!dt.Select("HLDDate=" + Now.AddDays(-1).ToString("yyyyMMdd"))[0]["HLDState"].ToString().Equals("N")
                        && (Now.Hour < 5))
                        ret = false;

                }
                // Applied last, so a Sunday returns false for every market type, even when the
                // table marks it "N" or the futures rule set true. Saturdays get no special case.
                if (Now.DayOfWeek == DayOfWeek.Sunday)
                    ret = false;
            }
            else
            {
                // Reported through both DornerelLogger channels, with alert code "9999", while the
                // caller still receives true.
                DornerelLogger.Logger.Error("假日檔未找到: " + Now.ToString("yyyyMMdd") + "設定值");
                DornerelLogger.Alert("9999", "假日檔未找到", "假日檔未找到: " + Now.ToString("yyyyMMdd") + "設定值");
            }

            return ret;

        }
        /// <summary>
        /// GetSqlCmdStringWithParam
        /// </summary>
        /// <param name="cmd">cmd</param>
        /// <returns>cmd</returns>
        public static string GetSqlCmdStringWithParam(SqlCommand cmd)
        {
            // Produces a readable copy of the command for log lines by replacing parameter names
            // in CommandText with their values. The command itself is not modified. Example:
            // "WHERE Id=@Id AND Code=@Code", with Int32 @Id = 5 and string @Code = "abc", becomes
            // "WHERE Id=5 AND Code='abc'".
            string RetCommand = cmd.CommandText;
            // 長的參數名稱先換，@HLDDate 不會換掉 @HLDDate2 的開頭
            foreach (SqlParameter objParam in cmd.Parameters.Cast<SqlParameter>().OrderByDescending(p => p.ParameterName.Length))
            {
                // The DbType decides quoting: the integer, Decimal and Double types listed are
                // inserted bare, and everything else, including strings, dates, Boolean, Single
                // and Byte, gets single quotes. String.Replace is ordinal and case-sensitive, so
                // "@id" in the text is not replaced by a parameter named "@Id".
                switch (objParam.DbType)
                {
                    case DbType.Decimal:
                    case DbType.Double:
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.Int64:
                    case DbType.UInt16:
                    case DbType.UInt32:
                    case DbType.UInt64:
                        // A null Value leaves nothing in place of the name. DBNull.Value is not
                        // null, but its ToString is empty, so it also prints as nothing here.
                        RetCommand = RetCommand.Replace(objParam.ParameterName, objParam.Value == null ? "" : objParam.Value.ToString());
                        break;
                    default:
                        // Quote characters inside the value are copied as they are. A DBNull or
                        // null value prints as two single quotes.
                        RetCommand = RetCommand.Replace(objParam.ParameterName, "'" + (objParam.Value == null ? "" : objParam.Value.ToString()) + "'");
                        break;
                }
            }
            // The result is used only in DBLogger.Info lines by the parameterized helpers. It is
            // never executed.
            return RetCommand;
        }
    }
}
