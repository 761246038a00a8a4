/*
 * Hands out increasing sequence numbers that survive restarts by saving checkpoints in NetNo.xml,
 * kept in the application configuration file's folder. The static constructor reads the stored
 * checkpoint, jumps one interval past it and writes the next checkpoint. GetNetNo then increments
 * in memory under a lock, and rereads and rewrites the file whenever a checkpoint or the maximum
 * is reached. Each ReadNetNo call also reloads MaxNetNo, OrgNetNo and IntevalNetNo.
 */
using System;
using System.Xml;
using Dornerel.SDK.Logging;

namespace Dornerel.SDK.Utility
{
    /// <summary>
    /// NetNoHelper
    /// </summary>
    public class NetNoHelper
    {
        static NetNoHelper()
        {
            //計算 NetNo
            if (m_nNetNo == 0)
            {
                m_strPath = GetstrPath();
                // ReadNetNo must run first because it loads INTEVAL_NETNO from the file. With file
                // values NetNo 3000 and IntevalNetNo 1000, the counter starts at 4000, checkpoint
                // 5000 is saved, and the first GetNetNo returns 4001.
                m_nNetNo = ReadNetNo(m_strPath);
                //+000~999
                m_nNetNo = m_nNetNo + INTEVAL_NETNO;
                //計算下一個存檔點
                m_nChkPoint = GetNextChkPoint(m_nNetNo);
                //寫入下一個存檔點
                WriteNetNo(m_nChkPoint, m_strPath);
            }
        }

        private static string GetstrPath()
        {
            string strSetupInformation = "";
            strSetupInformation = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            strSetupInformation = strSetupInformation.Replace(@"/", @"\");
            // Keeps everything up to and including the last backslash, so a configuration file at
            // "C:\app\x.config" gives "C:\app\".
            strSetupInformation = strSetupInformation.Substring(0, strSetupInformation.LastIndexOf(@"\") + 1);

            m_strPath = strSetupInformation + m_strPath;
            return m_strPath;
        }

        /// <summary>
        /// 傳回下一個 NetNo
        /// </summary>
        /// <returns></returns>
        public static int GetNetNo()
		{
			//判斷CheckPoint
            lock (m_lockobj)
            {
                if (m_nNetNo < MAX_NETNO)
                {
                    m_nNetNo++;

                    // Reaching the checkpoint rereads the file, which holds the checkpoint written
                    // earlier, so numbering goes on without a gap: 4999 is followed by 5000, and
                    // the checkpoint moves to 6000.
                    if (m_nNetNo >= m_nChkPoint)
                    {
                        m_nNetNo = ReadNetNo(m_strPath);
                        //計算新的存檔點
                        m_nChkPoint = GetNextChkPoint(m_nNetNo);
                        //寫入新的存檔點
                        WriteNetNo(m_nChkPoint, m_strPath);
                    }
                }
                else
                {
                    // Setting 1 first makes ReadNetNo's m_nNetNo >= MAX_NETNO test fail, so it
                    // reads the NetNo element rather than OrgNetNo.
                    m_nNetNo = 1;
                    m_nNetNo = ReadNetNo(m_strPath);
                    //計算新的存檔點
                    m_nChkPoint = GetNextChkPoint(m_nNetNo);
                    //寫入新的存檔點
                    WriteNetNo(m_nChkPoint, m_strPath);
                }
                return m_nNetNo;
            }
		}
		
		private static void WriteNetNo(int nNetNo, string strConfigFile)
		{
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.Load(strConfigFile);
                // SelectSingleNode takes the first NetNo element anywhere in the document; if
                // there is none, the resulting null reference ends up in the catch.
                XmlNode objNetNo = objDoc.SelectSingleNode("//NetNo");
                DornerelLogger.Logger.Info("NetNoHelper:Write NetNo xml:"+nNetNo.ToString());
                objNetNo.InnerText = nNetNo.ToString();
                objDoc.Save(strConfigFile);
            }
            catch (Exception objEx)
            {
                DornerelLogger.Logger.Error("NetNoHelper:寫入網單異常："+objEx.ToString());
                DornerelLogger.Alert("4001", "寫入網單異常", objEx.ToString());
                // The rethrow keeps only the text of the original exception, and when thrown from
                // the static constructor it makes the type fail to initialize.
                throw new Exception(objEx.ToString());
            }
		}
		
		private static int ReadNetNo(string strConfigFile)
		{
			int nNetNo = 0;
            try
            {
                DornerelLogger.Logger.Info("Read NetNo xml .");

                #region 加入MaxNetNo的判斷
                XmlDocument objDoc = new XmlDocument();
                objDoc.Load(strConfigFile);
                MAX_NETNO = Convert.ToInt32(objDoc.SelectSingleNode("//MaxNetNo").InnerText);
                ORG_NETNO = Convert.ToInt32(objDoc.SelectSingleNode("//OrgNetNo").InnerText);
                INTEVAL_NETNO = Convert.ToInt32(objDoc.SelectSingleNode("//IntevalNetNo").InnerText);

                if (m_nNetNo >= MAX_NETNO)
                    nNetNo = Convert.ToInt32(objDoc.SelectSingleNode("//OrgNetNo").InnerText);
                else
                    nNetNo = Convert.ToInt32(objDoc.SelectSingleNode("//NetNo").InnerText);
                #endregion

                if (nNetNo == 0) nNetNo++;
            }
            catch (Exception objEx)
            {
                DornerelLogger.Logger.Error("NetNoHelper: 讀取網單異常："+objEx.ToString());
                DornerelLogger.Alert("4001", "讀取網單異常", objEx.ToString());
                throw new Exception(objEx.ToString());
            }
			return nNetNo;
		}
		
		private static int GetNextChkPoint(int nNetNo)
		{
            // Rounds down to a multiple of the interval and adds one interval, so 4321 gives 5000;
            // a result above MAX_NETNO restarts at ORG_NETNO.
            int nTest = nNetNo / INTEVAL_NETNO * INTEVAL_NETNO + INTEVAL_NETNO;
            if (nTest > MAX_NETNO) nTest = ORG_NETNO;
			return nTest;
		}

        private static int m_nNetNo = 0;
        private static int m_nChkPoint = 0;      
        private static int MAX_NETNO = 99999;
        private static int ORG_NETNO = 0;
        private static int INTEVAL_NETNO = 1000;
        private static string m_strPath = "NetNo.xml";
        private static object m_lockobj = new object();
    }
}
