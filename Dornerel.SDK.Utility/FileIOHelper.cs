/*
 * Removes old files from one or more folders, judging age by each file's last write time in whole
 * days. Both overloads split a ';'-separated list of paths and handle each folder in its own try
 * block, so one failing folder does not stop the rest. They delete only top-level files older than
 * KeepDays, and the second overload also filters by extension.
 */
using System;
using System.IO;

using Dornerel.SDK.Logging;
using log4net;

namespace Dornerel.SDK.Utility
{
    public class FileIOHelper
    {
        /// <summary>
        /// 刪除指定資料夾過期的Log檔
        /// </summary>
        /// <param name="path">指定要刪除的路徑</param>
        /// <param name="KeepDays">保留天數(x天之前的檔案都刪掉)</param>
        public static void DeleteLogFiles(string path, int KeepDays)
        {
            string[] multipath = path.Split(';');
            string tempPath = "";
            for (int i = 0; i < multipath.Length; i++)
            {
                // Forward slashes become backslashes, so "D:/logs" is treated as "D:\logs". An
                // empty entry, such as one left by a trailing ';', throws in DirectoryInfo and is
                // only logged.
                tempPath = multipath[i].Replace("/", @"\");
                
                try
                {
                    DirectoryInfo di = new DirectoryInfo(tempPath);
                    if (di.Exists)
                    {
                        foreach (FileInfo fileinfo in di.GetFiles())
                        {
                            // The comparison is strict: with KeepDays 7, a file 7 days and 23
                            // hours old gives 7 and is kept. An exception while deleting one file
                            // skips the rest of that folder's files.
                            if (GetDays(fileinfo) > KeepDays)
                            {
                                fileinfo.Delete();
                                DornerelLogger.Logger.Debug("File Deleted:" + fileinfo.FullName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DornerelLogger.Logger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// 刪除指定資料夾過期的Log檔
        /// </summary>
        /// <param name="path">指定要刪除的路徑</param>
        /// <param name="KeepDays">保留天數(x天之前的檔案都刪掉)</param>
        public static void DeleteLogFiles(string path, int KeepDays,string CleanFileEXT)
        {
            string[] multipath = path.Split(';');
            string tempPath = "";
           
            for (int i = 0; i < multipath.Length; i++)
            {
                tempPath = multipath[i].Replace("/", @"\");
                try
                {
                    DirectoryInfo di = new DirectoryInfo(tempPath);
                    if (di.Exists)
                    {
                        foreach (FileInfo fileinfo in di.GetFiles())
                        {
                            // This is a case-sensitive substring test on the extension without its
                            // dot: "log" matches ".log" and ".log1", and an empty CleanFileEXT
                            // matches every file.
                            if (fileinfo.Extension.Replace(".", "").IndexOf(CleanFileEXT) >= 0)
                            {
                                if (GetDays(fileinfo) > KeepDays)
                                {
                                    fileinfo.Delete();
                                    DornerelLogger.Logger.Debug("File Deleted:" + fileinfo.FullName);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DornerelLogger.Logger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// 計算檔案的最後寫入時間到今天的日數
        /// </summary>
        /// <param name="file">檔案資訊</param>
        /// <returns>檔案超過幾天</returns>
        private static Int32 GetDays(FileInfo file)
        {
            int tempintDays = 0;
            //檔案的最後更新日期
            DateTime d = file.LastWriteTime;
            // TimeSpan.Days truncates toward zero, so only full elapsed days count, and a write
            // time in the future gives zero or a negative value.
            tempintDays = (DateTime.Now - d).Days;
            return tempintDays;
        }
    }
}
