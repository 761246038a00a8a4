/*
 * Tests DBHelper's insert, update, delete, query, transaction, stored-procedure, behaviour-log and
 * trade-day calls, and WebAuthority's user, group and function-permission lookups, against the
 * APPUSERS and BehaviourLog databases. Each class's static constructor rebuilds the tables it
 * needs once, before its first fact. Every fact uses its own Id range (1xx to 6xx) and commodity
 * code, so the row counts it checks are not disturbed by other facts. DBHelper reports failures
 * through its ref error string, so the tests check that string rather than catching exceptions.
 * Both classes share the "Database" collection and never run in parallel.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using Dornerel.SDK.Utility;
using Xunit;

#pragma warning disable 618 // the obsolete DBHelper overloads are jobs too

namespace Dornerel.Tests
{
    /// <summary>DBHelper against the SQL Server stand-in (MariaDB behind a TDS listener).</summary>
    [Collection("Database")]
    public class DbTests
    {
        /// <summary>
        /// Public so that WebAuthorityTests can seed its tables through the same database and Exec.
        /// </summary>
        public static readonly string AppUsers = ConfigurationManager.ConnectionStrings["APPUSERS"].ConnectionString;
        /// <summary>
        /// The database where the function-id overloads write UserBehaviourLog rows.
        /// </summary>
        private static readonly string m_strLog = ConfigurationManager.ConnectionStrings["BehaviourLog"].ConnectionString;

        /// <summary>Runs statements through DBHelper, failing on a message.</summary>
        public static void Exec(string strConn, params string[] strSqls)
        {
            // Starts empty. Any message DBHelper leaves fails the assertion and is shown in the
            // failure output.
            string strErr = "";
            DBHelper.Transaction("test", new ArrayList(strSqls), strConn, ref strErr);
            Assert.Equal("", strErr);
        }

        static DbTests()
        {
            // Dropping before creating lets reruns start from an empty TestOrder. Inside the
            // procedures, the alias in "t.Commo = Commo" is what tells the column apart from the
            // parameter of the same name; without it the comparison would be column against
            // column.
            Exec(AppUsers, "DROP TABLE IF EXISTS TestOrder", "CREATE TABLE TestOrder (Id INT PRIMARY KEY, Commo VARCHAR(20), Qty INT)",
                "DROP PROCEDURE IF EXISTS sp_TestOrderOfCommo",
                "CREATE PROCEDURE sp_TestOrderOfCommo(IN Commo VARCHAR(20)) SELECT t.Id, t.Qty FROM TestOrder t WHERE t.Commo = Commo ORDER BY t.Id",
                "DROP PROCEDURE IF EXISTS sp_TestOrderTotal",
                "CREATE PROCEDURE sp_TestOrderTotal(IN Commo VARCHAR(20), OUT Total VARCHAR(250)) SELECT CAST(SUM(t.Qty) AS CHAR) INTO Total FROM TestOrder t WHERE t.Commo = Commo",
                "DROP PROCEDURE IF EXISTS sp_TestOrderSets",
                "CREATE PROCEDURE sp_TestOrderSets(IN Commo VARCHAR(20)) BEGIN SELECT t.Id FROM TestOrder t WHERE t.Commo = Commo; SELECT COUNT(*) AS N FROM TestOrder; END",
                "DROP PROCEDURE IF EXISTS sp_TestOrderAdd",
                "CREATE PROCEDURE sp_TestOrderAdd(IN Id INT, IN Commo VARCHAR(20)) INSERT INTO TestOrder VALUES (Id, Commo, 1)",
                "DROP PROCEDURE IF EXISTS sp_TestOrderAddTotal",
                "CREATE PROCEDURE sp_TestOrderAddTotal(IN Id INT, IN Commo VARCHAR(20), OUT Total VARCHAR(250)) BEGIN INSERT INTO TestOrder VALUES (Id, Commo, 1); SELECT CAST(COUNT(*) AS CHAR) INTO Total FROM TestOrder; END");
        }

        private static int Count(string strWhere)
        {
            string strErr = "";
            // The condition is spliced into the SQL text. Only the row count is returned, and the
            // error text is ignored.
            return DBHelper.QueryData("test", "SELECT Id FROM TestOrder WHERE " + strWhere, AppUsers, ref strErr).Rows.Count;
        }

        [Fact]
        public void InsertUpdateDelete_PlainAndWithParameters()
        {
            string strErr = "";
            // InsertData returns the number of affected rows.
            Assert.Equal(1, DBHelper.InsertData("test", "INSERT INTO TestOrder VALUES (101, 'TXF', 2)", AppUsers, ref strErr));
            // The SqlParameter overload. The Unicode value 期貨 is read back through Count below.
            Assert.Equal(1, DBHelper.InsertData("test", "INSERT INTO TestOrder VALUES (@Id, @Commo, @Qty)", AppUsers,
                new[] { new SqlParameter("@Id", 102), new SqlParameter("@Commo", "期貨"), new SqlParameter("@Qty", 3) }, ref strErr));
            // Both rows 101 and 102 are updated, so the count is 2.
            Assert.Equal(2, DBHelper.UpdateData("test", "UPDATE TestOrder SET Qty = 5 WHERE Id IN (101, 102)", AppUsers, ref strErr));
            Assert.Equal(1, DBHelper.UpdateData("test", "UPDATE TestOrder SET Qty = @Qty WHERE Id = @Id", AppUsers,
                new[] { new SqlParameter("@Qty", 9), new SqlParameter("@Id", 102) }, ref strErr));
            Assert.Equal(1, Count("Id = 102 AND Qty = 9 AND Commo = '期貨'"));
            Assert.Equal(1, DBHelper.DeleteData("test", "DELETE FROM TestOrder WHERE Id = @Id", AppUsers, new[] { new SqlParameter("@Id", 102) }, ref strErr));
            Assert.Equal(1, DBHelper.DeleteData("test", "DELETE FROM TestOrder WHERE Id = 101", AppUsers, ref strErr));
            // The error text is still empty after all six calls.
            Assert.Equal("", strErr);
            Assert.Equal(0, Count("Id IN (101, 102)"));

            // Failure is seen through strErr, which carries the server's message naming the
            // missing table.
            DBHelper.InsertData("test", "INSERT INTO NoSuchTable VALUES (1)", AppUsers, ref strErr);
            Assert.Contains("NoSuchTable", strErr);
        }

        [Fact]
        public void QueryData_Overloads()
        {
            // Two MXF rows with quantities 1 and 4.
            Exec(AppUsers, "INSERT INTO TestOrder VALUES (201, 'MXF', 1), (202, 'MXF', 4)");
            string strErr = "";
            Assert.Equal(2, DBHelper.QueryData("test", "SELECT * FROM TestOrder WHERE Commo = 'MXF'", AppUsers, ref strErr).Rows.Count);
            DataTable dt = DBHelper.QueryData("test", "SELECT Qty FROM TestOrder WHERE Id = @Id", AppUsers, new[] { new SqlParameter("@Id", 202) }, ref strErr);
            Assert.Equal(4, Convert.ToInt32(dt.Rows[0]["Qty"]));
            // The list overload runs the statements in order and returns the last one's rows, so
            // the preceding UPDATE is visible and the result is 7.
            dt = DBHelper.QueryData("test", new ArrayList { "UPDATE TestOrder SET Qty = 7 WHERE Id = 201", "SELECT Qty FROM TestOrder WHERE Id = 201" }, AppUsers, ref strErr);
            Assert.Equal(7, Convert.ToInt32(dt.Rows[0][0]));
            // statements without a row count (DDL) before the query
            dt = DBHelper.QueryData("test", new ArrayList { "DROP TABLE IF EXISTS TestIds", "CREATE TABLE TestIds (Id INT)", "INSERT INTO TestIds VALUES (8)", "SELECT Id FROM TestIds" }, AppUsers, ref strErr);
            Assert.Equal(8, Convert.ToInt32(dt.Rows[0][0]));
            // The overload that adds "SYS" and "SUB" returns the same rows.
            Assert.Equal(1, DBHelper.QueryData("test", "SELECT Id FROM TestOrder WHERE Id = 201", AppUsers, "SYS", "SUB", ref strErr).Rows.Count);
            Assert.Equal("", strErr);

            // QueryData refuses text that does not start with SELECT. The count below still finds
            // both MXF rows, which shows the DELETE never ran.
            dt = DBHelper.QueryData("test", "DELETE FROM TestOrder", AppUsers, ref strErr);
            Assert.Contains("does not start with SELECT", strErr);
            Assert.Equal(2, Count("Commo = 'MXF'"));
        }

        [Fact]
        public void Transaction_AllOrNothing()
        {
            string strErr = "";
            // Both statements commit together, leaving 301 with Qty 2.
            DBHelper.Transaction("test", new ArrayList { "INSERT INTO TestOrder VALUES (301, 'GTF', 1)", "UPDATE TestOrder SET Qty = 2 WHERE Id = 301" }, AppUsers, ref strErr);
            Assert.Equal("", strErr);
            Assert.Equal(1, Count("Id = 301 AND Qty = 2"));
            // DDL inside a transaction does not stop the update from committing: Qty becomes 3.
            DBHelper.Transaction("test", new ArrayList { "CREATE TABLE IF NOT EXISTS TestIds (Id INT)", "UPDATE TestOrder SET Qty = 3 WHERE Id = 301" }, AppUsers, ref strErr);
            Assert.Equal("", strErr);
            Assert.Equal(1, Count("Id = 301 AND Qty = 3"));

            // The second insert repeats key 301 and fails. The whole transaction rolls back, so
            // 302, although inserted first, is not there.
            DBHelper.Transaction("test", new ArrayList { "INSERT INTO TestOrder VALUES (302, 'GTF', 1)", "INSERT INTO TestOrder VALUES (301, 'DUP', 1)" }, AppUsers, ref strErr);
            Assert.NotEqual("", strErr);
            Assert.Equal(0, Count("Id = 302"));
        }

        [Fact]
        public void StoredProcedures_DataOutputAndTwoSets()
        {
            Exec(AppUsers, "INSERT INTO TestOrder VALUES (401, 'EXF', 3), (402, 'EXF', 5)");
            string strErr = "";
            // Parameter names are given without '@', and the string values are matched to the
            // names by position.
            DataTable dt = DBHelper.ExecProcData("test", "sp_TestOrderOfCommo", AppUsers, new[] { "Commo" }, new[] { "EXF" }, ref strErr);
            // The procedure orders the rows by Id.
            Assert.Equal(new[] { 401, 402 }, dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Id"])).ToArray());
            // Adds 403 with a quantity of 1.
            DBHelper.ExecProc("test", "sp_TestOrderAdd", AppUsers, new[] { "Id", "Commo" }, new[] { "403", "EXF" }, ref strErr);
            Assert.Equal(1, Count("Id = 403"));
            // The EXF quantities are 3 + 5 + 1 = 9, returned as text through the output parameter
            // named "Total".
            Assert.Equal("9", DBHelper.ExecProcOutPutData("test", "sp_TestOrderTotal", AppUsers, new[] { "Commo" }, new[] { "EXF" }, "Total", ref strErr));
            // Two SELECTs give two tables. The first holds EXF ids 401 to 403, and the second the
            // total row count.
            DataSet ds = DBHelper.ExecProcDataSet("test", "sp_TestOrderSets", AppUsers, new[] { "Commo" }, new[] { "EXF" }, ref strErr);
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(3, ds.Tables[0].Rows.Count);
            Assert.Equal("", strErr);

            // Two names against one value: null is returned with a message instead of running the
            // procedure.
            Assert.Null(DBHelper.ExecProcData("test", "sp_TestOrderOfCommo", AppUsers, new[] { "Commo", "Extra" }, new[] { "EXF" }, ref strErr));
            Assert.Contains("different amount", strErr);
        }

        [Fact]
        public void RefusedStatements_RunNothing()
        {
            Exec(AppUsers, "INSERT INTO TestOrder VALUES (501, 'KXF', 1), (502, 'KXF', 1), (503, 'KXF', 1), (504, 'KXF', 1)");
            string strErr = "";
            XmlDocument desc = new XmlDocument();
            desc.LoadXml("<desc>刪除委託</desc>");
            // UpdateData refuses anything that does not start with UPDATE and returns -1. All four
            // overloads do this, and the count of 4 afterwards shows none of the deletes ran.
            Assert.Equal(-1, DBHelper.UpdateData("test", "DELETE FROM TestOrder WHERE Id = 501", AppUsers, ref strErr));
            Assert.Equal("Fail: Update Statement does not start with UPDATE!", strErr);
            Assert.Equal(-1, DBHelper.UpdateData("test", "DELETE FROM TestOrder WHERE Id = 502", AppUsers, "SYS", "SUB", ref strErr));
            Assert.Equal(-1, DBHelper.UpdateData("test", "DELETE FROM TestOrder WHERE Id = 503", AppUsers, 77, desc, ref strErr));
            Assert.Equal(-1, DBHelper.UpdateData("test", "DELETE FROM TestOrder WHERE Id = 504", AppUsers, "SYS", "SUB", 77, desc, ref strErr));
            Assert.Equal(4, Count("Commo = 'KXF'"));

            // Cleared so the following assertion is about this call alone.
            strErr = "";
            // A name-and-value mismatch returns an empty string before anything runs, so 505 is
            // never inserted even though the procedure would insert it.
            Assert.Equal("", DBHelper.ExecProcOutPutData("test", "sp_TestOrderAddTotal", AppUsers, new[] { "Id", "Commo", "Extra" }, new[] { "505", "KXF" }, "Total", ref strErr));
            Assert.Contains("different amount", strErr);
            Assert.Equal(0, Count("Id = 505"));
        }

        [Fact]
        public void FunctionIdOverload_LogsOneBehaviourRow()
        {
            // A user id unique to this run, "u" plus 10 hex characters, so the log rows counted
            // below come only from these calls.
            string strErr = "", strUser = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            XmlDocument desc = new XmlDocument();
            desc.LoadXml("<desc>查詢委託</desc>");
            // The overload with function id 77 and a description runs the query and also writes
            // one row to UserBehaviourLog in the BehaviourLog database.
            DBHelper.QueryData(strUser, "SELECT Id FROM TestOrder", AppUsers, 77, desc, ref strErr);

            DataTable dt = DBHelper.QueryData("test", "SELECT FucntionId, SqlCmd, BehaviourDesc FROM UserBehaviourLog WHERE UserId = @U", m_strLog,
                new[] { new SqlParameter("@U", strUser) }, ref strErr);
            Assert.Single(dt.Rows.Cast<DataRow>());
            Assert.Equal(77, Convert.ToInt32(dt.Rows[0]["FucntionId"]));
            // The description is stored as the XML's full markup, element tags included.
            Assert.Equal("<desc>查詢委託</desc>", dt.Rows[0]["BehaviourDesc"]);

            // no description: the row is logged with an empty one
            DBHelper.InsertData(strUser, "INSERT INTO TestOrder VALUES (601, 'NXF', 1)", AppUsers, 78, null, ref strErr);
            dt = DBHelper.QueryData("test", "SELECT BehaviourDesc FROM UserBehaviourLog WHERE UserId = @U AND FucntionId = 78", m_strLog,
                new[] { new SqlParameter("@U", strUser) }, ref strErr);
            // A null description is stored as an empty string, not as NULL.
            Assert.Equal("", dt.Rows[0]["BehaviourDesc"]);
            Assert.Equal(1, Count("Id = 601"));
        }

        [Fact]
        public void IsTradeDay_HolidayRowsAndNightSession()
        {
            // Today's and yesterday's dates are the HLD keys. The flags come from the clock, so
            // the expectations fit whatever moment the test runs.
            string strToday = DateTime.Now.ToString("yyyyMMdd"), strYesterday = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
            bool isSunday = DateTime.Now.DayOfWeek == DayOfWeek.Sunday, isNight = DateTime.Now.Hour < 5;
            // Replaces HLD with two rows, today and yesterday, each with a flag. The assertions
            // show that 'Y' makes that date a non-trading day.
            Action<string, string> hld = (today, yesterday) => Exec(AppUsers, "DELETE FROM HLD",
                "INSERT INTO HLD VALUES ('" + strToday + "', '" + today + "'), ('" + strYesterday + "', '" + yesterday + "')");

            hld("N", "N");
            // With today not flagged, Stock trades on every day except Sunday.
            Assert.Equal(!isSunday, DBHelper.IsTradeDay("test", AppUsers, DBHelper.MarketType.Stock));
            hld("Y", "N");
            // For example, at 03:00 on a Wednesday, Future reads Tuesday's 'N' and gives true. At
            // 10:00 it reads Wednesday's 'Y' and gives false.
            Assert.False(DBHelper.IsTradeDay("test", AppUsers, DBHelper.MarketType.Stock));
            // the night session before 05:00 belongs to yesterday's trading day
            Assert.Equal(isNight && !isSunday, DBHelper.IsTradeDay("test", AppUsers, DBHelper.MarketType.Future));
            hld("N", "Y");
            // Flags reversed: Future is true only after 05:00 on a day other than Sunday.
            Assert.Equal(!isNight && !isSunday, DBHelper.IsTradeDay("test", AppUsers, DBHelper.MarketType.Future));

            Exec(AppUsers, "DELETE FROM HLD");
            log4net.Appender.MemoryAppender alerts = new log4net.Appender.MemoryAppender();
            ((log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetLogger("EMSAlert").Logger).AddAppender(alerts);
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            // With no holiday rows, IsTradeDay returns true on any day, Sunday included, and logs
            // an alert carrying Code=9999 to the "EMSAlert" logger.
            Assert.True(DBHelper.IsTradeDay("test", AppUsers, DBHelper.MarketType.Stock));
            Assert.Contains(alerts.GetEvents(), e => e.RenderedMessage.Contains("Code=9999") && e.RenderedMessage.Contains("假日檔未找到"));
        }

        [Fact]
        public void GetSqlCmdStringWithParam_NumbersBareStringsQuoted()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM TestOrder WHERE Id = @Id AND Commo = @Commo");
            cmd.Parameters.Add(new SqlParameter("@Id", 5));
            cmd.Parameters.Add(new SqlParameter("@Commo", "TXF"));
            // Each parameter is written in place: the number 5 bare and the string TXF in single
            // quotes.
            Assert.Equal("SELECT * FROM TestOrder WHERE Id = 5 AND Commo = 'TXF'", DBHelper.GetSqlCmdStringWithParam(cmd));
        }
    }

    /// <summary>WebAuthority against the SQL Server stand-in.</summary>
    [Collection("Database")]
    public class WebAuthorityTests
    {
        static WebAuthorityTests()
        {
            // Mono's System.Web installs its web configuration system the first time an HttpRequest
            // is made; outside an ASP.NET host that system has no application config, so the
            // tests' own configuration (the connection strings) is put back.
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // Saved before the first HttpRequest and written back right after. Without this,
            // ConfigurationManager would no longer find APPUSERS.
            object appConfig = configSystem.GetValue(null);
            new HttpRequest("", "http://localhost/", "");
            configSystem.SetValue(null, appConfig);

            // Seeds the tables: amy is in branch 9801 and groups G_TRADE and G_VIEW, and bob is in
            // G_VIEW. AppRule gives F01 a role per group. The authority rows are typed G, U and A,
            // and the last column on the F04 row is 'Y'; the facts below show what each row grants
            // or denies.
            DbTests.Exec(DbTests.AppUsers, "DELETE FROM UserBhno", "DELETE FROM GroupMember", "DELETE FROM AppRule",
                "DELETE FROM MIS_FunctionList", "DELETE FROM MIS_FunctionAuthority",
                "INSERT INTO UserBhno VALUES ('amy', '9801')",
                "INSERT INTO GroupMember VALUES ('G_TRADE', 'amy'), ('G_VIEW', 'amy'), ('G_VIEW', 'bob')",
                "INSERT INTO AppRule VALUES ('F01', 'G_TRADE', 'TRADER'), ('F01', 'G_VIEW', 'VIEWER')",
                "INSERT INTO MIS_FunctionList VALUES ('F01'), ('F02'), ('F03'), ('F04')",
                "INSERT INTO MIS_FunctionAuthority VALUES ('F01', 'G_TRADE', 'G', NULL), ('F02', 'bob', 'U', NULL), ('F03', '', 'A', NULL), ('F04', 'G_VIEW', 'G', 'Y')");
        }

        private static HttpRequest Request(string strFunction)
        {
            // The function id goes into both the URL and the query-string argument, so the request
            // overloads can read it as the FunctionID parameter.
            return new HttpRequest("default.aspx", "http://localhost/default.aspx?FunctionID=" + strFunction, "FunctionID=" + strFunction);
        }

        [Fact]
        public void UserIdBhnoAndGroups()
        {
            // The domain prefix is dropped: "CORP\amy" gives "amy".
            Assert.Equal("amy", WebAuthority.getUserID(@"CORP\amy"));
            Assert.Equal("9801", WebAuthority.getUserBhno("amy"));
            // A user with no UserBhno row gets an empty string.
            Assert.Equal("", WebAuthority.getUserBhno("nobody"));
            // Sorted first, so the order in which rows come back does not matter.
            Assert.Equal(new[] { "G_TRADE", "G_VIEW" }, WebAuthority.getUserGroup("amy").Rows.Cast<DataRow>().Select(r => r["Group_ID"].ToString()).OrderBy(g => g).ToArray());
        }

        [Fact]
        public void FunctionGroup_FourOverloads()
        {
            // amy's two groups each map F01 to a role, giving TRADER and VIEWER.
            Assert.Equal(new[] { "TRADER", "VIEWER" }, WebAuthority.getFucntionGroup("amy", "F01").Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(g => g).ToArray());
            Assert.Equal(2, WebAuthority.getFucntionGroup("amy", Request("F01")).Rows.Count);
            // The two list calls show that the first listed role the user holds is returned: ADMIN
            // is not held, so VIEWER wins here, while TRADER wins in the next call. bob holds only
            // VIEWER, which gives "".
            Assert.Equal("VIEWER", WebAuthority.getFucntionGroup("amy", "F01", new[] { "ADMIN", "VIEWER", "TRADER" }));
            Assert.Equal("TRADER", WebAuthority.getFucntionGroup("amy", Request("F01"), new[] { "TRADER", "VIEWER" }));
            Assert.Equal("", WebAuthority.getFucntionGroup("bob", "F01", new[] { "TRADER" }));
        }

        [Fact]
        public void CheckAccessAuthority_RowsGrantExceptionsDeny()
        {
            // amy reaches F01 through the G_TRADE group row. bob is not in G_TRADE.
            Assert.True(WebAuthority.checkAccessAuthority("amy", "F01"));
            Assert.False(WebAuthority.checkAccessAuthority("bob", "F01"));
            // The user row for bob matches "BOB", so the user id is compared without regard to
            // case.
            Assert.True(WebAuthority.checkAccessAuthority("BOB", Request("F02")));
            // The A row for F03 matches "f03", so function ids ignore case. It grants bob but not
            // carl, who appears in none of the seeded tables.
            Assert.True(WebAuthority.checkAccessAuthority("bob", "f03"));
            // The F04 row marked 'Y' for G_VIEW denies amy even though she belongs to G_VIEW.
            Assert.False(WebAuthority.checkAccessAuthority("amy", Request("F04")));
            Assert.False(WebAuthority.checkAccessAuthority("carl", "F03"));
        }
    }
}
