/*
 * Answers who a web user is and what they may use, from SQL Server data behind the APPUSERS
 * connection string. getUserID strips the domain from a logon name; getUserGroup runs a stored
 * procedure listing the user's groups, and every authorization method starts from that list. The
 * getFucntionGroup overloads bind the groups as named parameters and read the [Rule] values
 * AppRule grants for a function, optionally picking the first of a caller-supplied set;
 * checkAccessAuthority queries MIS_FunctionAuthority one group at a time. SQL errors are logged
 * and become empty results, an empty string or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.DirectoryServices;
using Dornerel.SDK.Logging;

namespace Dornerel.SDK.Utility
{
    public class WebAuthority
    {
        /// <summary>
        /// Read from configuration when an instance is created; a missing APPUSERS entry makes the
        /// indexer return null and ToString throw, so construction fails.
        /// </summary>
        private string MSSQL1Conn = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();

        /// <summary>
        /// 取得使用者ID
        /// </summary>
        /// <param name="LogonUserIdentity"></param>
        public static string getUserID(string LogonUserIdentity)
        {
            int findAt = LogonUserIdentity.IndexOf("\\");
            LogonUserIdentity = LogonUserIdentity.Substring(findAt + 1, LogonUserIdentity.Length - findAt - 1);

            return LogonUserIdentity;
        }

        /// <summary>
        /// 取得使用者歸屬
        /// </summary>
        /// <param name="UserId"></param>
        public static string getUserBhno(string UserId)
        {
            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            string Bhno = "";

            // SqlDataAdapter.Fill opens a closed connection by itself, so no explicit Open is
            // needed; the Close in finally runs whether or not the query succeeds.
            SqlConnection sqlConn = new SqlConnection(ConnectionStr);
            DataTable results = new DataTable();

            try
            {
                SqlCommand myCommand = new SqlCommand("sp_GetUserBhno", sqlConn);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@UserId", UserId));

                SqlDataAdapter myDA = new SqlDataAdapter(myCommand);
                myDA.Fill(results);

                if (results.Rows.Count > 0)
                {
                    // Only the first column of the first row counts; with no rows, or when a
                    // SqlException is logged, the branch number stays an empty string.
                    Bhno = results.Rows[0][0].ToString();
                }
            }
            catch (SqlException se)
            {
                DornerelLogger.Logger.Error(se.ToString());
            }
            finally
            {
                if (sqlConn != null)
                {
                    try
                    {
                        sqlConn.Close();
                    }
                    catch (SqlException SQLexc)
                    {
                        DornerelLogger.Logger.Error(SQLexc.ToString());
                    }
                }
            }
            return Bhno;
        }
        /// <summary>
        /// 取得使用者的所屬群組清單
        /// </summary>
        /// <param name="UserId"></param>
        public static DataTable getUserGroup(string UserId)
        {
            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            SqlConnection sqlConn = new SqlConnection(ConnectionStr);
            DataTable results = new DataTable();

            try
            {
                // The getFucntionGroup overloads take column 0 of each returned row as a group id,
                // while checkAccessAuthority reads a column named Group_ID by name, so the
                // procedure's result must keep that column.
                SqlCommand myCommand = new SqlCommand("sp_find_all_Groups", sqlConn);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@Member", UserId));

                SqlDataAdapter myDA = new SqlDataAdapter(myCommand);
                myDA.Fill(results);
            }
            catch (SqlException se)
            {
                DornerelLogger.Logger.Error(se.ToString());
            }
            finally
            {
                if (sqlConn != null)
                {
                    try
                    {
                        sqlConn.Close();
                    }
                    catch (SqlException SQLexc)
                    {
                        DornerelLogger.Logger.Error(SQLexc.ToString());
                    }
                }
            }
            // After a logged SqlException the table is still returned, so a failed lookup looks to
            // callers like a user with fewer or no groups.
            return results;
        }
        /// <summary>
        /// 取得使用者指定功能代號的群組授權
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="FunctionID"></param>
        public static DataTable getFucntionGroup(string UserId, string FunctionID)
        {
            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            DataTable userGroup;
            DataTable appGroup = new DataTable();
            userGroup = getUserGroup(UserId);

            string groups = "";
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // Builds one named parameter per group and a matching list for the IN clause; three
            // groups give "@Group0,@Group1,@Group2", so group names are bound as values and never
            // spliced into the SQL text. With no groups the list is empty; any SqlException that
            // follows is logged inside GetDataTable and an empty table comes back.
            for (int i = 0; i < userGroup.Rows.Count; i++)
            {
                string row = userGroup.Rows[i][0].ToString();
                string paramName = "@Group" + i;
                sqlParams.Add(new SqlParameter(paramName, row));
                if (i < userGroup.Rows.Count - 1)
                    groups = groups + paramName + ",";
                else
                    groups = groups + paramName;
            }
            // A null FunctionID is sent as an empty string so the parameter carries a value
            // instead of null.
            sqlParams.Add(new SqlParameter("@FunctionID", FunctionID ?? string.Empty));
            string Cmd = String.Format("select [Rule] From AppRule where FunctionID = @FunctionID and GroupID in({0}) ", groups);

            // The result has one column, Rule, with a row for each rule AppRule grants this
            // function in any of the user's groups; the same rule granted through two groups
            // appears twice.
            appGroup = GetDataTable(Cmd, ConnectionStr, sqlParams.ToArray());
            return appGroup;
        }
        /// <summary>
        /// 取得使用者Request參數代號的群組授權
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="Request"></param>
        public static DataTable getFucntionGroup(string UserId, HttpRequest Request)
        {
            string FunctionID = "";
            // The HttpRequest indexer looks the key up across query string, form, cookies and
            // server variables; when it is absent the function id is an empty string, so no null
            // reaches the query.
            if (Request["FunctionID"] != null)
            {
                FunctionID = Request["FunctionID"].ToString();
            }

            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            DataTable userGroup;
            DataTable appGroup = new DataTable();
            userGroup = getUserGroup(UserId);

            string groups = "";
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            for (int i = 0; i < userGroup.Rows.Count; i++)
            {
                string row = userGroup.Rows[i][0].ToString();
                string paramName = "@Group" + i;
                sqlParams.Add(new SqlParameter(paramName, row));
                if (i < userGroup.Rows.Count - 1)
                    groups = groups + paramName + ",";
                else
                    groups = groups + paramName;
            }
            sqlParams.Add(new SqlParameter("@FunctionID", FunctionID));
            string Cmd = String.Format("select [Rule] From AppRule where FunctionID = @FunctionID and GroupID in({0}) ", groups);

            appGroup = GetDataTable(Cmd, ConnectionStr, sqlParams.ToArray());
            return appGroup;
        }
        /// <summary>
        /// 取得使用者指定功能代號和group的群組授權
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="FunctionID"></param>
        /// <param name="Group"></param>
        public static string getFucntionGroup(string UserId, string FunctionID, string[] Group)
        {
            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            string returnGroups = "";
            DataTable userGroup;
            DataTable appGroup = new DataTable();
            userGroup = getUserGroup(UserId);

            string groups = "";
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            for (int i = 0; i < userGroup.Rows.Count; i++)
            {
                string row = userGroup.Rows[i][0].ToString();
                string paramName = "@Group" + i;
                sqlParams.Add(new SqlParameter(paramName, row));
                if (i < userGroup.Rows.Count - 1)
                    groups = groups + paramName + ",";
                else
                    groups = groups + paramName;
            }
            sqlParams.Add(new SqlParameter("@FunctionID", FunctionID ?? string.Empty));
            string Cmd = String.Format("select [Rule] From AppRule where FunctionID = @FunctionID and GroupID in({0}) ", groups);

            appGroup = GetDataTable(Cmd, ConnectionStr, sqlParams.ToArray());

            // The caller's Group order sets priority: the first name in Group that equals any
            // granted rule is returned. Example: Group {"Edit","View"} with rules {"View","Edit"}
            // returns "Edit". With no match the result is an empty string; Group must not be null.
            for (int j = 0; j < Group.Length; j++)
            {
                for (int i = 0; i < appGroup.Rows.Count; i++)
                {
                    if (Group[j] == appGroup.Rows[i][0].ToString())
                    {
                        returnGroups = appGroup.Rows[i][0].ToString();
                        return returnGroups;
                    }
                }
            }
            return returnGroups;
        }
        /// <summary>
        /// 取得使用者依據指定Request參數名稱和代號的群組授權
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="Request"></param>
        /// <param name="Group"></param>
        public static string getFucntionGroup(string UserId, HttpRequest Request, String[] Group)
        {
            string FunctionID = "";
            if (Request["FunctionID"] != null)
            {
                FunctionID = Request["FunctionID"].ToString();
            }

            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            string returnGroups = "";
            DataTable userGroup;
            DataTable appGroup = new DataTable();
            userGroup = getUserGroup(UserId);

            string groups = "";
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            for (int i = 0; i < userGroup.Rows.Count; i++)
            {
                string row = userGroup.Rows[i][0].ToString();
                string paramName = "@Group" + i;
                sqlParams.Add(new SqlParameter(paramName, row));
                if (i < userGroup.Rows.Count - 1)
                    groups = groups + paramName + ",";
                else
                    groups = groups + paramName;
            }
            sqlParams.Add(new SqlParameter("@FunctionID", FunctionID));
            string Cmd = String.Format("select [Rule] From AppRule where FunctionID = @FunctionID and GroupID in({0}) ", groups);

            appGroup = GetDataTable(Cmd, ConnectionStr, sqlParams.ToArray());

            // Same priority search as the FunctionID overload, against the rules found for the
            // request's FunctionID.
            for (int j = 0; j < Group.Length; j++)
            {
                for (int i = 0; i < appGroup.Rows.Count; i++)
                {
                    if (Group[j] == appGroup.Rows[i][0].ToString())
                    {
                        returnGroups = appGroup.Rows[i][0].ToString();
                        return returnGroups;
                    }
                }
            }
            return returnGroups;
        }
        /// <summary>
        /// 確認使用者權限是否可以存取指定功能代號的WEB
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="FunctionID"></param>
        public static bool checkAccessAuthority(string userId, String FunctionID)
        {
            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            bool Authority = false;
            DataTable data = new DataTable();
            DataTable userGroup = new DataTable();

            userGroup = getUserGroup(userId);
            // A user with no group rows runs no query at all and is denied, even though the query
            // also accepts per-user (Type 'U') and everyone (Type 'A') entries.
            if (userGroup.Rows.Count > 0)
            {
                for (int i = 0; i < userGroup.Rows.Count; i++)
                {
                    // A row qualifies when it grants the function to this group (Type 'G'), to
                    // this user id compared upper-cased (Type 'U'), or to all (Type 'A'), and is
                    // not marked Excp = 'Y'; the requested function id is upper-cased before
                    // matching MIS_FunctionList.
                    string _Cmd = "select 1 from MIS_FunctionAuthority a join MIS_FunctionList f on a.FunctionID = f.FunctionID  where (((a.GroupID =@GroupID and a.Type = 'G' ) or (upper(a.GroupID) =upper(@UserID) and a.Type = 'U' ) or a.Type = 'A' ) and (Excp is null or Excp <>'Y')) and f.FunctionID = Upper(@FunctionID)";
                    data = GetDataTable(_Cmd, ConnectionStr,
                        new SqlParameter("@GroupID", userGroup.Rows[i]["Group_ID"].ToString()),
                        new SqlParameter("@FunctionID", FunctionID ?? string.Empty),
                        new SqlParameter("@UserID", userId ?? string.Empty));
                    // The first group that yields a row decides; remaining groups are not queried.
                    if (data.Rows.Count != 0)
                    {
                        Authority = true;
                        break;
                    }
                }
            }

            // Only denials are logged, with the function id and user id.
            if (!Authority)
                DornerelLogger.Logger.Error("FunctionID: " + FunctionID + " UserID: " + userId + " Authority Failed!!");

            return Authority;
        }
        /// <summary>
        /// 確認使用者權限是否可以存取指定Request參數名稱的WEB
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="Request"></param>
        public static bool checkAccessAuthority(string userId, HttpRequest Request)
        {
            string FunctionID = "";
            if (Request["FunctionID"] != null)
            {
                FunctionID = Request["FunctionID"].ToString();
            }
            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            bool Authority = false;
            DataTable data = new DataTable();
            DataTable userGroup = new DataTable();

            // Same check as the FunctionID overload; a request without FunctionID searches for an
            // empty function id.
            userGroup = getUserGroup(userId);
            if (userGroup.Rows.Count > 0)
            {
                for (int i = 0; i < userGroup.Rows.Count; i++)
                {
                    string _Cmd = "select 1 from MIS_FunctionAuthority a join MIS_FunctionList f on a.FunctionID = f.FunctionID  where (((a.GroupID =@GroupID and a.Type = 'G' ) or (upper(a.GroupID) =upper(@UserID) and a.Type = 'U' ) or a.Type = 'A' ) and (Excp is null or Excp <>'Y')) and f.FunctionID = Upper(@FunctionID)";
                    data = GetDataTable(_Cmd, ConnectionStr,
                        new SqlParameter("@GroupID", userGroup.Rows[i]["Group_ID"].ToString()),
                        new SqlParameter("@FunctionID", FunctionID),
                        new SqlParameter("@UserID", userId ?? string.Empty));
                    if (data.Rows.Count != 0)
                    {
                        Authority = true;
                        break;
                    }
                }
            }

            if (!Authority)
                DornerelLogger.Logger.Error("FunctionID: " + FunctionID + " UserID: " + userId + " Authority Failed!!");

            return Authority;
        }
        /// <summary>
        /// 執行查詢並取得資料表
        /// </summary>
        /// <param name="SqlCmd"></param>
        /// <param name="sqlConn"></param>
        /// <param name="parameters"></param>
        private static DataTable GetDataTable(string SqlCmd, string sqlConn, params SqlParameter[] parameters)
        {
            string ConnectionStr = ConfigurationManager.ConnectionStrings["APPUSERS"].ToString();
            SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
            DataTable results = new DataTable();

            try
            {
                // The connection used is the one built from the sqlConn argument, and parameters
                // are attached as given; an SqlParameter can belong to only one command, so each
                // call needs fresh parameter objects.
                sqlConnection = new SqlConnection(sqlConn);
                SqlCommand myCommand = new SqlCommand(SqlCmd, sqlConnection);
                if (parameters != null)
                    myCommand.Parameters.AddRange(parameters);
                SqlDataAdapter myDA = new SqlDataAdapter(myCommand);
                myDA.Fill(results);
                // Logged only after a successful fill, and only the SQL text, not the parameter
                // values.
                DornerelLogger.Logger.Info(SqlCmd);
            }
            catch (SqlException se)
            {
                // Only SqlException is caught: it is logged and the table returned as it stands.
                // Other exceptions, such as a malformed connection string, reach the caller after
                // the finally block closes the connection.
                DornerelLogger.Logger.Error(se.ToString());
            }
            finally
            {
                if (sqlConnection != null)
                {
                    try
                    {
                        sqlConnection.Close();
                    }
                    catch (SqlException SQLexc)
                    {
                        DornerelLogger.Logger.Error(SQLexc.ToString());
                    }
                }
            }
            return results;
        }
    }
}
