using System;
using log4net;

namespace Dornerel.SDK.Logging
{
    /// <summary>
    /// 共用 Log 元件：一般 Log 走 Logger，EMS 告警走 Alert(寫到 logger "EMSAlert"，config 可另外導向)
    /// </summary>
    public class DornerelLogger
    {
        private static readonly ILog m_Logger = LogManager.GetLogger("DornerelLogger");
        private static readonly ILog m_AlertLogger = LogManager.GetLogger("EMSAlert");
        private static string m_strSysName = "";
        private static string m_strSubSysName = "";

        /// <summary>
        /// 一般 Log
        /// </summary>
        public static ILog Logger
        {
            get { return m_Logger; }
        }

        /// <summary>
        /// 取得指定名稱的 Logger
        /// </summary>
        public static ILog GetLogger(string strName)
        {
            return LogManager.GetLogger(strName);
        }

        /// <summary>
        /// 設定告警帶出的系統及子系統名稱
        /// </summary>
        public static void SetSysInfo(string SysName, string SubSysName)
        {
            m_strSysName = SysName;
            m_strSubSysName = SubSysName;
        }

        /// <summary>
        /// EMS 告警
        /// </summary>
        public static void Alert(string Code, string Message)
        {
            Alert(Code, Message, Message);
        }

        /// <summary>
        /// EMS 告警：一筆記錄帶代碼、系統、子系統、標題及內容
        /// </summary>
        public static void Alert(string Code, string Title, string Detail)
        {
            m_AlertLogger.Error(String.Format("Code={0}|Sys={1}|SubSys={2}|Title={3}|Detail={4}", Code, m_strSysName, m_strSubSysName, Title, Detail));
        }
    }
}
