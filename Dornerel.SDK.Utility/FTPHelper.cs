/*
 * Copies single files between the local disk and a remote server, either over FTP with
 * FtpWebRequest or over SFTP with SSH.NET's SftpClient. Each method builds its own connection from
 * the host and credentials passed in, copies one file, and returns true only when the copy loop or
 * library call finishes. The FTP pair copies through a buffer of the caller's size, reading until
 * a read returns zero, and catches only WebException. The SFTP pair hands the stream to the
 * library and catches every exception. Caught failures are logged and raised as an alert with code
 * 9999, then false is returned.
 */
using System;
using System.Linq;

namespace Dornerel.SDK.Utility
{
    using System;
    using System.IO;
    using System.Net;
    using Renci.SshNet;
    using Dornerel.SDK.Logging;
    
    public class FTPHelper
    {
        /// <summary>
        /// 下載檔案
        /// </summary>
        /// <param name="ftpFile">遠端檔案路徑</param>
        /// <param name="localPath">本機複製路徑</param>
        /// <param name="UserId">FTP授權帳號</param>
        /// <param name="Password">FTP授權密碼</param>
        /// <param name="bufferSize">FTP Buff Size調整</param>
        /// <param name="type">執行檔案類型A:ASCII檔B:其他類型的檔案</param>
        /// <returns>True/False</returns>
        public static bool DownLoadFileFromServer(string ftpFile, string localPath,string UserId, string Password, int bufferSize,string type)
        {
            Stream ftpStream = null;
            FileStream outputStream = null;
            Boolean result = false;
            string tempFileName = "";
  
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create((ftpFile));
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.Proxy = null;

                // A type other than "A" or "B" leaves UseBinary at the request's default.
                if (type == "A")
                {
                    request.UseBinary = false;
                }
                else if (type == "B")
                {
                    request.UseBinary = true;
                }
    
                request.Credentials = new NetworkCredential(UserId, Password);
                // GetResponse logs in and starts the transfer, so a login failure or a missing
                // remote file shows up here as a WebException and leaves result false.
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                ftpStream = response.GetResponseStream();
                tempFileName = Path.GetFileName(request.RequestUri.AbsolutePath);
  
                // A URI ending in '/' gives an empty name, so nothing is written locally and false
                // is returned.
                if (tempFileName.Length != 0)
                {
                    
                    if (!Directory.Exists(localPath))
                        Directory.CreateDirectory(localPath);
                    // The name is appended with no separator, so localPath must end with one:
                    // "D:\in\" plus "a.txt" gives "D:\in\a.txt". FileMode.Create replaces any
                    // existing file of that name.
                    outputStream = File.Open(localPath + tempFileName, FileMode.Create);
                    byte[] buffer = new byte[bufferSize];
  
                    while (true)
                    {
                        Array.Clear(buffer, 0, buffer.Length);
  
                        // Only bytesRead bytes are written, because a network read can return
                        // fewer bytes than the buffer holds; a return of zero marks the end of the
                        // stream.
                        int bytesRead = ftpStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        outputStream.Write(buffer, 0, bytesRead);
                    }
                    result = true;
                }
            }
            catch (WebException ex)
            {
                DornerelLogger.Logger.Error(ex);
                DornerelLogger.Alert("9999", ex.ToString());
            }
            finally
            {
                // Both streams are closed even after an exception. Exceptions other than
                // WebException, such as an IOException from File.Open, still reach the caller once
                // this block has run.
                if (ftpStream!=null)
                    ftpStream.Close();
                if (outputStream!=null)
                {
                    outputStream.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// 上傳檔案
        /// </summary>
        /// <param name="ftpPath">遠端檔案路徑</param>
        /// <param name="localFile">本端檔案</param>
        /// <param name="UserId">FTP授權帳號</param>
        /// <param name="Password">FTP授權密碼</param>
        /// <param name="bufferSize">FTP Buff Size調整</param>
        /// <param name="type">執行檔案類型A:ASCII檔B:其他類型的檔案</param>
        /// <returns>True/False</returns>
        public static bool UploadFileToServer(string ftpPath, string localFile, string UserId, string Password, int bufferSize, string type)
        {
            Stream ftpStream = null;
            FileStream uploadStream = null;
            Boolean result = false;
            string tempFileName = "";
            // The remote name is the local file's name appended to ftpPath, so ftpPath must end
            // with '/'.
            tempFileName = Path.GetFileName(localFile); 
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create((ftpPath+tempFileName));//fullpath Ex: ftp://127.0.0.1/MyLocalFile.jpg
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Proxy = null;

                if (type == "A")
                {
                    request.UseBinary = false;
                }
                else if (type == "B")
                {
                    request.UseBinary = true;
                }

                request.Credentials = new NetworkCredential(UserId, Password);
                // The local file is checked before the request stream is open. If it is
                // missing, nothing is sent, the remote file is left as it is and false is returned.
                FileInfo uploadFile = new FileInfo(localFile);
                if (uploadFile.Exists)
                {
                    // GetRequestStream connects and logs in; errors here are WebExceptions and
                    // leave result false.
                    ftpStream = request.GetRequestStream();
                    // Read access only, sharing read and write, so a read-only file or one another
                    // program holds open can be sent.
                    uploadStream = File.Open(localFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    byte[] buffer = new byte[bufferSize];
                    while (true)
                    {
                        Array.Clear(buffer, 0, buffer.Length);
                        int bytesRead = uploadStream.Read(buffer, 0, bufferSize);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        ftpStream.Write(buffer, 0, bytesRead);
                    }
                    // Set once every local byte has been written to the request stream, before
                    // that stream is closed in finally.
                    result = true;
                }
            }
            catch (WebException ex)
            {
                
                DornerelLogger.Logger.Error(ex);
                DornerelLogger.Alert("9999",ex.ToString());
            }
            finally
            {
                if (ftpStream != null)
                    ftpStream.Close();
                if (uploadStream != null)
                {
                    uploadStream.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Download File from SFTP Server 
        /// </summary>
        /// <param name="IP"> SFTP Server IP</param>
        /// <param name="Port"> SFTP Server Port</param>
        /// <param name="UserId">SFTP Server UserId</param>
        /// <param name="Password">SFTP Server Password</param>
        /// <param name="remotePath"> Remote file with full path</param>
        /// <param name="localPath"> Destination folder</param>
        public static bool DownLoadFileFromSFTP(string IP, int Port,String UserId, string Password, string remotePath, string localPath)
        {
            bool result = false;
            string tempFileName = "";
            // The local folder is created before connecting, so it exists afterwards even when the
            // remote file is missing or the connection fails.
            try
            {
                //目標目錄
                if (!Directory.Exists(localPath))
                    Directory.CreateDirectory(localPath);
                
                //獲取原始檔名
                tempFileName = Path.GetFileName(remotePath);
                
                // The using block disposes the client even when Connect or the download throws,
                // and every exception is caught below.
                using (SftpClient client = new SftpClient(IP, Port, UserId, Password)) //新建連線
                {
                    //開始進行連線
                    client.Connect();
                    if (client.Exists(remotePath))
                    {
                        // The local file is created only after the remote path is found to exist,
                        // and File.Create truncates a file of the same name. As with FTP,
                        // localPath needs a trailing separator.
                        using (Stream file = File.Create(localPath + tempFileName)) //開始下載檔案，並儲存到當前目標目錄
                        {
                            // If the download throws partway, the partly written file stays on
                            // disk while result remains false.
                            client.DownloadFile(remotePath, file);
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                    client.Disconnect(); //檔案操作完成，關閉連線
                }
            }
            catch (Exception ex)
            {
                DornerelLogger.Logger.Error(ex);
                DornerelLogger.Alert("9999", ex.ToString());
            }
            return result;
        }

        /// <summary>
        ///  Upload File to SFTP Server
        /// </summary>
        /// <param name="IP"> SFTP Server IP</param>
        /// <param name="Port"> SFTP Server Port</param>
        /// <param name="UserId">SFTP Server UserId</param>
        /// <param name="Password">SFTP Server Password</param>
        /// <param name="localFilePath"> Local file full path</param>
        /// <param name="remotePath"> Remote file with full path</param>
        public static bool UploadFileToSFTP(string IP, int Port, String UserId, string Password, string localFilePath, string remotePath)
        {
            bool result = false;
            string tempFileName = "";
            try
            {
                // The local file is checked before any connection is opened, so a missing file
                // returns false with no network traffic.
                if (File.Exists(localFilePath))
                {
                    //獲取原始檔名
                    tempFileName = Path.GetFileName(localFilePath);

                    using (SftpClient client = new SftpClient(IP, Port, UserId, Password)) //新建連線
                    {
                        client.Connect(); //開始進行連線
                        using (FileStream file = File.OpenRead(localFilePath)) //開始上傳檔案到目標目錄
                        {
                            // remotePath is used as a folder prefix: "/upload/" plus "a.txt" gives
                            // "/upload/a.txt", so it must end with '/'.
                            client.UploadFile(file, remotePath + tempFileName);
                            result = true;
                        }
                        client.Disconnect(); //檔案操作完成，關閉連線
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DornerelLogger.Logger.Error(ex);
                DornerelLogger.Alert("9999", ex.ToString());
            }
            return result;
        }
    }
}
