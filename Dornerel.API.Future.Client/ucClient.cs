/*
 * A COM-visible Windows Forms control that gives client programs domestic (F) and foreign (FF)
 * futures trading. Each market uses two encrypted TCP sockets, one for orders and one for reports,
 * plus an HTTP query service. A login method checks the version, market rights and certificate
 * through the query service, then starts the order-socket BackgroundWorker; when that socket's
 * login succeeds, its progress handler starts the matching receive worker. Callers see event code
 * 102 only after the receive subscription is acknowledged. Order methods check, sign and compose
 * tag=value messages into synchronized send queues, which background threads encrypt and write,
 * while received messages travel through other queues into the report events. Connection and login
 * flags, per-socket cipher transforms and account lists are state shared by caller threads,
 * workers and those threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Security;
using System.Windows.Forms;
using System.Xml;
using Dornerel.SDK.Logging;
using Dornerel.SDK.Utility;
using MelratixCAPIATLLib;
using Dornerel.API.Future.Client.OrderFormat;

namespace Dornerel.API.Future.Client
{
    [Guid("5B5612D1-F730-468E-A2A8-CB0B106EC868")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IClientEvents))]
    public partial class ucClient : UserControl, ucIClient
    {
        #region DLL Import

        /// <summary>
        /// Imported from winmm so the polling loops can raise the system timer resolution to 1 ms
        /// around Thread.Sleep(1); without it a 1 ms sleep usually lasts a whole default timer
        /// tick. Every call in this class is paired with timeEndPeriod using the same period of 1.
        /// </summary>
        [DllImport("winmm.dll")]
        internal static extern UInt32 timeBeginPeriod(UInt32 period);

        /// <summary>
        /// Ends the 1 ms timer request started by timeBeginPeriod; it must get the same period
        /// value, or the raised resolution stays in effect for the process.
        /// </summary>
        [DllImport("winmm.dll")]
        internal static extern UInt32 timeEndPeriod(UInt32 period);

        #endregion

        #region Class Variable
        /// <summary>
        /// Signing and certificate component shared by GetSignature and GetCertStatus.
        /// GetCertStatus reads its result through GetErrorCode right after the lookup call, so the
        /// two calls depend on running back to back on this one instance.
        /// </summary>
        MelratixCAPI CAPI = new MelratixCAPI();
        /// <summary>
        /// Domestic account lines from the order login reply (tag 20102), one entry per line with
        /// the raw line as both key and value. CheckMarketType empties it, BKW_FOrder_DoWork
        /// refills it on login, and CheckFAccount reads comma fields 3 and 4 of each value as
        /// branch and account.
        /// </summary>
        private Dictionary<string, string> _dicFAccountInfo;
        /// <summary>
        /// Foreign counterpart of _dicFAccountInfo, filled from the foreign order login reply.
        /// CheckFFAccount and CheckFFSAccount read it, and FFQueryAccountInfo returns its values
        /// joined by newlines.
        /// </summary>
        private Dictionary<string, string> _dicFFAccountInfo;
        /// <summary>
        /// Maps an account number (comma field 4) to "Y" or "N", depending on whether the
        /// certificate of the ID in field 1 is valid today. Only FQueryAccountInfo builds it, and
        /// the domestic FIX-string order methods read it, so it is null until that query has run
        /// once.
        /// </summary>
        private Dictionary<string, string> dicFAccountID;
        /// <summary>
        /// Foreign certificate map with the same layout as dicFAccountID, built by
        /// FFQueryAccountInfo and read by the four foreign FIX-string order methods.
        /// </summary>
        private Dictionary<string, string> dicFFAccountID;
        /// <summary>
        /// Each worker owns one socket: order and receive for foreign (FF) and domestic (F)
        /// futures. The login methods start the order workers, and each receive worker is started
        /// from its order worker's progress handler once the order login is accepted.
        /// </summary>
        private System.ComponentModel.BackgroundWorker BKW_FFOrder;
        private System.ComponentModel.BackgroundWorker BKW_FFReceive;
        private System.ComponentModel.BackgroundWorker BKW_FOrder;
        private System.ComponentModel.BackgroundWorker BKW_FReceive;
        /// <summary>
        /// Designer container released in Dispose; the workers are created directly in
        /// InitializeComponent and are not added to it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Global Variable
        /// <summary>
        /// Connect flags turn true in the *Connect helpers and false on any socket error, rejected
        /// login or Logout. Each worker's read loop runs only while its flag is true, so clearing
        /// one from another thread ends that loop. The login flags turn true only after a 35=A
        /// reply whose tag 20101 is "0".
        /// </summary>
        private bool isFFOrderConnect = false;
        private bool isFFReceiveConnect = false;
        private bool isFFOrderLogin = false;
        private bool isFFReceiveLogin = false;
        private bool isFOrderConnect = false;
        private bool isFReceiveConnect = false;
        private bool isFOrderLogin = false;
        private bool isFReceiveLogin = false;
        /// <summary>
        /// Set by CheckMarketType from the market type codes. Login and LoginAccount start an order
        /// worker only when its flag is set, and no code here sets these flags back to false.
        /// </summary>
        private bool _isFOpen = false;
        private bool _isFFOpen = false;
        /// <summary>
        /// Taken from comma field 6 of the last account configuration line the order worker loads;
        /// returned unchanged by FQueryMultiFlag and FFQueryMultiFlag.
        /// </summary>
        private bool _isFMulti = false;
        private bool _isFFMulti = false;
        /// <summary>
        /// Set by LoginSubAccount and cleared by Logout. It lets BKW_FFOrder_DoWork run with the
        /// "FFS" account query even when CheckMarketType never set _isFFOpen.
        /// </summary>
        private bool _isFFSOpen = false;
        /// <summary>
        /// Gates the four domestic order methods that take order objects. It comes from IsCertValid
        /// at Login and LoginAccount, or from LoginSubAccount's inline date check.
        /// </summary>
        private bool isCertValid = false;   //認證是否有效

        /// <summary>
        /// Each successful connect attempt replaces the client with a new instance. On failures the
        /// workers call Close, but the field keeps the closed instance until the next attempt,
        /// which is why the completion handlers test it only against null.
        /// </summary>
        private TcpClient myTcpClient_FFOrder = null;
        private TcpClient myTcpClient_FOrder = null;
        private TcpClient myTcpClient_FFReceive = null;
        private TcpClient myTcpClient_FReceive = null;
        /// <summary>
        /// Streams obtained from the matching TcpClient at connect time. The send threads and the
        /// heartbeat code write to them concurrently with the worker's reads.
        /// </summary>
        private NetworkStream myNetworkStream_FFOrder = null;
        private NetworkStream myNetworkStream_FOrder = null;
        private NetworkStream myNetworkStream_FFReceive = null;
        private NetworkStream myNetworkStream_FReceive = null;

        /// <summary>
        /// Synchronized wrappers, because each queue is filled on one thread and drained on
        /// another. API callers fill the send queues, the DoWork loops fill the receive, error and
        /// bulletin queues, and the constructor's threads or the progress handlers drain them.
        /// </summary>
        private Queue myFOrderSendQueue = Queue.Synchronized(new Queue());
        private Queue myFOrderRcvQueue = Queue.Synchronized(new Queue());
        private Queue myFOrderErrQueue = Queue.Synchronized(new Queue());
        private Queue myFReceiveSendQueue = Queue.Synchronized(new Queue());
        private Queue myFReceiveRcvQueue = Queue.Synchronized(new Queue());
        private Queue myFReceiveErrQueue = Queue.Synchronized(new Queue());
        /// <summary>
        /// Bulletins (message type C) wait here until the receive worker's progress report 8 makes
        /// the handler dequeue one and raise OnFBulletinReport.
        /// </summary>
        private Queue myFBulletinRcvQueue = Queue.Synchronized(new Queue());
        private Queue myFFOrderSendQueue = Queue.Synchronized(new Queue());
        private Queue myFFOrderRcvQueue = Queue.Synchronized(new Queue());
        private Queue myFFOrderErrQueue = Queue.Synchronized(new Queue());
        private Queue myFFReceiveSendQueue = Queue.Synchronized(new Queue());
        private Queue myFFReceiveRcvQueue = Queue.Synchronized(new Queue());
        private Queue myFFReceiveErrQueue = Queue.Synchronized(new Queue());
        private Queue myFFBulletinRcvQueue = Queue.Synchronized(new Queue());

        /// <summary>
        /// Server host used for all four sockets and for the query service URL; every login path
        /// sets it before any query runs.
        /// </summary>
        private string str_IP = "";
        /// <summary>
        /// Filled from comma fields 2 and 3 of the configuration lines that each order worker loads
        /// before connecting; the receive workers reuse what their order worker stored.
        /// </summary>
        private int intFFOrder_Port = 0;
        private int intFFReceive_Port = 0;
        private int intFOrder_Port = 0;
        private int intFReceive_Port = 0;
        /// <summary>
        /// Negative on purpose: dtTimer.AddSeconds(-30) later than the last heartbeat time means
        /// more than 30 seconds have passed. For example, last send at t and now t+31 s gives t+1 s
        /// &gt; t, so a heartbeat goes out.
        /// </summary>
        private double dALVCKTime = -30;//下單連線Socket認證檢查時間

        /// <summary>
        /// ID number used for signing, certificate lookups, account queries and login tag 553.
        /// LoginAccount fills it from the service reply rather than from its arguments.
        /// </summary>
        private string IDNO = "";
        /// <summary>
        /// Holds the MD5 hash text from FormsAuthentication, not the plain password. It goes to the
        /// service login and to socket login tag 554, which MaskLoginPassword blanks in log lines.
        /// </summary>
        private string PWD = "";
        /// <summary>
        /// Sub-account number from LoginSubAccount. It is sent in tag 20048 of the foreign login
        /// and as the third argument of the "FFS" account query.
        /// </summary>
        private string SubCSEQ = "";
        /// <summary>
        /// Branch and account from LoginAccount, carried in tags 557 and 558 of every socket login
        /// message.
        /// </summary>
        private string _account = "";
        private string _bhno = "";

        /// <summary>
        /// Endpoint for every BillCenterHelper query, rebuilt from the host on each login path;
        /// each query method reads it at call time.
        /// </summary>
        private string strServiceUrl = "";
        /// <summary>
        /// When QSignEnhance sets this, domestic order methods sign once and reuse the cached
        /// plaintext, signature and certificate number in F_Enhance* until the domestic receive
        /// worker sees tag 150 equal to "8" or "P8" and clears the cache.
        /// </summary>
        private bool isFSignEnhance = false;
        private bool isFFSignEnhance = false;
        /// <summary>
        /// Signature cache for enhanced signing: plaintext, signature and certificate serial number
        /// of the first order signed since the last clearing. The order methods read and fill it
        /// inside their lock blocks.
        /// </summary>
        private string F_EnhancePlainText = "";
        private string F_EnhanceSignature = "";
        private string F_EnhanceCertNO = "";
        private string FF_EnhancePlainText = "";
        private string FF_EnhanceSignature = "";
        private string FF_EnhanceCertNO = "";

        /// <summary>
        /// Sent in tag 20104 of the foreign login: "M" for a master login and "S" for a sub-account
        /// login from LoginSubAccount, empty after Login.
        /// </summary>
        private string strisSubLogin = "N";
        /// <summary>
        /// "Y" only after LoginAccount; sent in tag 556 of every socket login so the server gets
        /// the login style.
        /// </summary>
        private string _isAccountLogin = "N";
        /// <summary>
        /// True when LoginSubAccount received an empty sub-account. The foreign FIX-string order
        /// methods then refuse with "250" before parsing anything.
        /// </summary>
        private bool isMasterAccount = false;

        /// <summary>
        /// Lock objects for building signed order bodies; each domestic order method locks its own
        /// field around the signature cache access and the body assembly.
        /// </summary>
        private string lockFOrderNew = "";
        private string lockFOrderChangeQty = "";
        private string lockFOrderChangePrice = "";
        private string lockFOrderDelete = "";
        private string lockFFOrderNew = "";
        private string lockFFOrderChangeQty = "";
        private string lockFFOrderDelete = "";

        /// <summary>
        /// Key string for the login handshake. Init_EncryptorDecryptor derives every transform from
        /// it before a socket logs in, and the accepted 35=A reply then supplies the session key in
        /// tag 20103.
        /// </summary>
        public static string DefaultKey = "00000000-AAAA-BBBB-CCCC-0000FFFF0000";
        // Encryptor
        ICryptoTransform FRecev_Encryptor;
        /// <summary>
        /// One encryptor and decryptor per socket. Each pair starts from DefaultKey when its worker
        /// (re)connects and is replaced by the session key from that socket's login reply. The send
        /// threads read these fields at write time, so a queued message uses whichever key is
        /// current when it leaves.
        /// </summary>
        ICryptoTransform FRecev_Decryptor;
        ICryptoTransform FOrder_Encryptor;
        ICryptoTransform FOrder_Decryptor;
        ICryptoTransform FFRecev_Encryptor;
        ICryptoTransform FFRecev_Decryptor;
        ICryptoTransform FFOrder_Encryptor;
        ICryptoTransform FFOrder_Decryptor;

        //For BillCenter
        private bool g_isVerifyMode = false;
        /// <summary>
        /// Chooses the account query function in QAccountInfo: "M" after Login, "A" after
        /// LoginAccount; "S" and "V" are further values that switch handles.
        /// </summary>
        private string g_LoginMode = "";//登入模式：M、A、S、V
        #endregion

        #region Constructor

        /// <summary>
        /// ucClient Constructor
        /// </summary>
        public ucClient()
        {
            // Must run before the threads start, because the send threads' error paths call
            // BKW_FOrder.ReportProgress and BKW_FFOrder.ReportProgress and so need the workers to
            // exist.
            InitializeComponent();

            // Six background threads run for the life of the control, each an endless polling
            // loop: the send threads write queued order messages, and the other four turn queued
            // received messages into events. IsBackground lets the process exit even though no
            // loop ever returns.
            Thread thdFOrderSend = new Thread(new ThreadStart(DoFOrderSend));
            thdFOrderSend.Name = "DoFOrderSend";
            thdFOrderSend.IsBackground = true;
            thdFOrderSend.Start();

            Thread thdFOrderRecv = new Thread(new ThreadStart(DoFOrderReceive));
            thdFOrderRecv.Name = "DoFOrderRecv";
            thdFOrderRecv.IsBackground = true;
            thdFOrderRecv.Start();

            Thread thdFRecvRecv = new Thread(new ThreadStart(DoFReceive));
            thdFRecvRecv.Name = "DoFRecvRecv";
            thdFRecvRecv.IsBackground = true;
            thdFRecvRecv.Start();

            // The same three roles for the foreign socket pair: DoFFOrderSend writes,
            // DoFFOrderRecv raises order-socket replies and DoFFReceive raises execution reports.
            Thread thdFFOrderSend = new Thread(new ThreadStart(DoFFOrderSend));
            thdFFOrderSend.Name = "DoFFOrderSend";
            thdFFOrderSend.IsBackground = true;
            thdFFOrderSend.Start();

            Thread thdFFOrderRecv = new Thread(new ThreadStart(DoFFOrderRecv));
            thdFFOrderRecv.Name = "DoFFOrderRecv";
            thdFFOrderRecv.IsBackground = true;
            thdFFOrderRecv.Start();

            Thread thdFFRecvRecv = new Thread(new ThreadStart(DoFFReceive));
            thdFFRecvRecv.Name = "DoFFRecvRecv";
            thdFFRecvRecv.IsBackground = true;
            thdFFRecvRecv.Start();
        }
        /// <summary>
        /// Selects which socket's transform pair Init_EncryptorDecryptor resets; All resets the
        /// four pairs at once.
        /// </summary>
        private enum Init_CryptorType
        {
            All, FOrder, FRecev, FFOrder, FFRecev
        }
        /// <summary>
        /// Resets transforms to the DefaultKey pair. Each worker calls this at its B_Start label,
        /// so the login after every reconnect is encrypted with the default key again instead of
        /// the session key of the previous connection.
        /// </summary>
        private void Init_EncryptorDecryptor(Init_CryptorType Type)
        {
            switch (Type)
            {
                case Init_CryptorType.FOrder:
                    FOrder_Encryptor = CreateEncryptor(DefaultKey);
                    FOrder_Decryptor = CreateDecryptor(DefaultKey);
                    break;
                case Init_CryptorType.FRecev:
                    FRecev_Encryptor = CreateEncryptor(DefaultKey);
                    FRecev_Decryptor = CreateDecryptor(DefaultKey);
                    break;
                case Init_CryptorType.FFOrder:
                    FFOrder_Encryptor = CreateEncryptor(DefaultKey);
                    FFOrder_Decryptor = CreateDecryptor(DefaultKey);
                    break;
                case Init_CryptorType.FFRecev:
                    FFRecev_Encryptor = CreateEncryptor(DefaultKey);
                    FFRecev_Decryptor = CreateDecryptor(DefaultKey);
                    break;
                case Init_CryptorType.All:
                    FOrder_Encryptor = CreateEncryptor(DefaultKey);
                    FOrder_Decryptor = CreateDecryptor(DefaultKey);
                    FRecev_Encryptor = CreateEncryptor(DefaultKey);
                    FRecev_Decryptor = CreateDecryptor(DefaultKey);
                    FFOrder_Encryptor = CreateEncryptor(DefaultKey);
                    FFOrder_Decryptor = CreateDecryptor(DefaultKey);
                    FFRecev_Encryptor = CreateEncryptor(DefaultKey);
                    FFRecev_Decryptor = CreateDecryptor(DefaultKey);
                    break;
            }
        }
        #endregion

        #region User Event

        /// <summary>
        /// Every event carries a result code and a message. The general and error events come from
        /// the progress handlers and the login helpers. The order events are raised on the
        /// DoF*Receive background threads, so their handlers run off the UI thread.
        /// </summary>
        public event dlgFGeneralReport OnFGeneralReport;
        [ComVisible(false)]
        public delegate void dlgFGeneralReport(string strCode, string strMsg);
        public event dlgFErrorReport OnFErrorReport;
        [ComVisible(false)]
        public delegate void dlgFErrorReport(string strCode, string strMsg);
        public event dlgFOrderReport OnFOrderReport;
        [ComVisible(false)]
        public delegate void dlgFOrderReport(string strCode, string strMsg);
        public event dlgFBulletinReport OnFBulletinReport;
        [ComVisible(false)]
        public delegate void dlgFBulletinReport(string strCode, string strMsg);
        /// <summary>
        /// Foreign counterparts of the domestic events, raised on the matching paths of the FF
        /// workers and threads with the same code values.
        /// </summary>
        public event dlgFFGeneralReport OnFFGeneralReport;
        [ComVisible(false)]
        public delegate void dlgFFGeneralReport(string strCode, string strMsg);
        public event dlgFFErrorReport OnFFErrorReport;
        [ComVisible(false)]
        public delegate void dlgFFErrorReport(string strCode, string strMsg);
        public event dlgFFOrderReport OnFFOrderReport;
        [ComVisible(false)]
        public delegate void dlgFFOrderReport(string strCode, string strMsg);
        public event dlgFFBulletinReport OnFFBulletinReport;
        [ComVisible(false)]
        public delegate void dlgFFBulletinReport(string strCode, string strMsg);

        #endregion

        #region Login
        /// <summary>
        /// 使用者登入
        /// </summary>
        /// <param name="strIdno"></param>
        /// <param name="strPwd"></param>
        /// <param name="strIP"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string Login(string strIdno, string strPwd, string strIP, out string strMsg)
        {
            // Returns "203" while any socket is still flagged connected, so a second login needs
            // Logout first. Otherwise the chain stops at the first failing step: version check,
            // market type, then the service login, whose failure becomes "998".
            string strRtnCode = "";
            if (isFFOrderConnect || isFFReceiveConnect || isFOrderConnect || isFReceiveConnect)
            {
                strRtnCode = "203";
                strMsg = "重複登入，請先登出";
            }
            else
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("登入開始 --- 元件[MULTICHART]");
                // Login mode "M" makes QAccountInfo call SYS_QAccountInfo when the order workers
                // load their configuration.
                g_LoginMode = "M";
                _isAccountLogin = "N";
                strisSubLogin = "";
                IDNO = strIdno;
                // Only the hash text of the password is kept; the same value goes to the service
                // login below and to the socket logins in tag 554.
                PWD = FormsAuthentication.HashPasswordForStoringInConfigFile(strPwd, "MD5");
                str_IP = strIP;
                // Every query from here on, including the version and market checks, goes to this
                // URL, so it must be built first.
                strServiceUrl = "http://" + str_IP + ":8080/QueryService.aspx";//查詢服務

                strRtnCode = CheckVersion(out strMsg);
                if (strRtnCode != "000")
                {
                    return strRtnCode;
                }

                // Besides checking rights, CheckMarketType sets _isFOpen and _isFFOpen and empties
                // both account maps; the worker starts below depend on those flags.
                strRtnCode = CheckMarketType(IDNO, out strMsg);
                if (strRtnCode != "000")
                {
                    return strRtnCode;
                }

                strRtnCode = QSYS_Login(out strMsg);
                if (strRtnCode != "000")
                {
                    // Any failing service login code is replaced by "998", and the service's
                    // message is kept in strMsg.
                    strRtnCode = "998";
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("{0}: 登入驗證失敗 - {1}", strRtnCode, strMsg));
                }
                else
                {
                    // Certificate validity is checked once here and cached; the domestic
                    // order-object methods rely on this value and do not look the certificate up
                    // again.
                    isCertValid = IsCertValid(IDNO);
                    // Sets the sign-enhance flags from the query service. It swallows its own
                    // errors, so a failed query just leaves enhancement off.
                    QSignEnhance();
                    // Only workers whose market flag is set start. The receive workers follow
                    // later, from each order worker's progress handler, after the socket login is
                    // accepted.
                    if (_isFOpen) BKW_FOrder.RunWorkerAsync();
                    if (_isFFOpen) BKW_FFOrder.RunWorkerAsync();
                    // "101" only means the asynchronous login has begun; success arrives later as
                    // event code 102, after the receive subscription is acknowledged.
                    strRtnCode = "101";
                    strMsg = "登入開始";
                }
            }
            return strRtnCode;
        }

        /// <summary>
        /// 帳號登入
        /// </summary>
        /// <param name="bhno"></param>
        /// <param name="account"></param>
        /// <param name="pwd"></param>
        /// <param name="ip"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public string LoginAccount(string bhno, string account, string pwd, string ip, out string result)
        {
            // Same duplicate-login guard as Login. Here the service login runs first, because
            // IDNO, which the version and market steps need, is read from its reply.
            string strRtnCode = "";
            if (isFFOrderConnect || isFFReceiveConnect || isFOrderConnect || isFReceiveConnect)
            {
                strRtnCode = "203";
                result = "重複登入，請先登出";
                return strRtnCode;
            }

            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("登入開始(帳號登入) --- 元件[MULTICHART]");
            // Mode "A" makes QAccountInfo use SYS_QAccountInfo and passes "A" as the query's third
            // argument.
            g_LoginMode = "A";
            _isAccountLogin = "Y";
            PWD = FormsAuthentication.HashPasswordForStoringInConfigFile(pwd, "MD5");
            _account = account;
            _bhno = bhno;
            str_IP = ip;
            strServiceUrl = "http://" + str_IP + ":8080/QueryService.aspx";//查詢服務

            // Unlike Login, a failed account login returns "998" at once, with the service message
            // in result.
            strRtnCode = QSYS_Login2(bhno, account, out result);
            if (strRtnCode != "000")
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("{0}: 登入驗證失敗 - {1}", strRtnCode, result));
                return "998";
            }

            // IDNO comes from comma field 1 of the first reply line with at least three fields;
            // "x,ID,y" sets IDNO to "ID". If no line qualifies, IDNO keeps whatever value it had
            // before.
            foreach (string strRecord in result.Split('\n'))
            {
                string[] strFields = strRecord.Split(',');
                if (strFields.Length > 2)
                {
                    IDNO = strFields[1];
                    break;
                }
            }

            strRtnCode = CheckVersion(out result);
            if (strRtnCode != "000")
            {
                return strRtnCode;
            }

            // result is reused for each step, so on success it ends up holding the text "登入開始" set
            // below, not the account reply.
            strRtnCode = CheckMarketType(IDNO, out result);
            if (strRtnCode != "000")
            {
                return strRtnCode;
            }

            // From here the flow matches Login: cache the certificate state, read the enhancement
            // flags and start the order workers whose markets are open.
            isCertValid = IsCertValid(IDNO);
            QSignEnhance();
            if (_isFOpen) BKW_FOrder.RunWorkerAsync();
            if (_isFFOpen) BKW_FFOrder.RunWorkerAsync();
            strRtnCode = "101";
            result = "登入開始";
            return strRtnCode;
        }
        #endregion

        /// <summary>
        /// 母子帳驗證
        /// </summary>
        /// <param name="strIDNO"></param>
        /// <param name="strPwd"></param>
        /// <param name="strIP"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string LoginSubAccount(string strIdno, string strCseq, string strPwd, string strIP, out string strMsg)
        {
            // Foreign-only login for master or sub-accounts. It checks the version and the
            // certificate dates itself, then starts only BKW_FFOrder with _isFFSOpen set. It runs
            // neither CheckMarketType nor the service login, and any exception becomes "999".
            string strRtnCode = "";
            try
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("母子帳登入開始");
                _isAccountLogin = "N";
                // An empty sub-account means a master login ("M"); anything else is a sub-account
                // login ("S"), sent in tag 20104.
                if (strCseq.Equals(""))
                {
                    strisSubLogin = "M";
                }
                else
                {
                    strisSubLogin = "S";
                }
                IDNO = strIdno;
                SubCSEQ = strCseq;
                PWD = FormsAuthentication.HashPasswordForStoringInConfigFile(strPwd, "MD5");
                str_IP = strIP;
                strServiceUrl = "http://" + str_IP + ":8080/QueryService.aspx";//查詢服務
                // The running assembly's file version string feeds QVersion, which sends only the
                // major part to the service and compares the whole version locally.
                string m_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("目前版本: " + m_Version);
                #region 版本檢查
                string result = "";
                strRtnCode = QVersion("F", new Version(m_Version), out result);
                if (strRtnCode != "000")
                {
                    strMsg = result;
                    return strRtnCode;
                }
                #endregion

                #region 憑證認證
                DateTime dtNow = DateTime.Today;//今日時間
                string dtstart = ""; string dtend = ""; string cacheResult = "";
                // The certificate must be valid today, compared by date only, with both ends
                // inclusive: a certificate whose end date is today still passes.
                GetCertStatus(strIdno, out dtstart, out dtend, out cacheResult);
                if (cacheResult.Equals("成功"))
                {
                    if (DateTime.Compare(dtNow, DateTime.Parse(dtstart).Date) >= 0 && DateTime.Compare(DateTime.Parse(dtend).Date, dtNow) >= 0)
                    {
                        isCertValid = true;
                    }
                    else
                    {
                        strRtnCode = "106";//未授權憑證
                        strMsg = "未授權憑證";
                        return strRtnCode;
                    }
                }
                else
                {
                    // The lookup failed (message other than "成功"), so the login stops with "999"
                    // before any socket activity.
                    strRtnCode = "999";
                    strMsg = "取得憑證狀態失敗";
                    return strRtnCode;
                }
                #endregion

                // This duplicate check looks only at the foreign sockets and comes after the
                // certificate check, so an open domestic session does not block this login.
                if (isFFOrderConnect || isFFReceiveConnect)
                {
                    strRtnCode = "203";
                    strMsg = "重複登入，請先登出";
                    return strRtnCode;
                }


                // Makes BKW_FFOrder_DoWork accept the start even when _isFFOpen is false, querying
                // accounts with type "FFS" and the stored sub-account.
                _isFFSOpen = true;
                //判斷子帳號有沒有 或為母帳號
                if (strCseq.Equals(""))
                {
                    // Master logins keep query access but the foreign FIX-string order methods
                    // refuse them with "250".
                    isMasterAccount = true;
                }
                else
                {
                    isMasterAccount = false;
                }
                // RunWorkerAsync throws if the worker is already running; the catch below turns
                // that into "999".
                BKW_FFOrder.RunWorkerAsync();

                strRtnCode = "101";
                strMsg = "登入開始";
            }
            catch (Exception ex)
            {
                strRtnCode = "999";
                strMsg = "其他錯誤";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("Login Error", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 使用者登出
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string Logout(out string strMsg)
        {
            // Logout only clears state. The workers' read loops test the connect flags, so each
            // DoWork stops on its next pass and RunWorkerCompleted then sends the protocol logout
            // and closes the socket. The account maps and send queues are left as they are.
            string strRtnCode = "";

            try
            {
                #region H3 Codes

                isFFOrderConnect = false;
                isFFReceiveConnect = false;
                isFOrderConnect = false;
                isFReceiveConnect = false;
                _isFFSOpen = false;
                // Clearing the enhancement flags and caches means the next login reads
                // QSignEnhance again and the next order signs afresh.
                isFSignEnhance = false;
                isFFSignEnhance = false;
                F_EnhancePlainText = "";
                F_EnhanceSignature = "";
                F_EnhanceCertNO = "";
                FF_EnhancePlainText = "";
                FF_EnhanceSignature = "";
                FF_EnhanceCertNO = "";
                #endregion
                // "103" is returned without waiting for the sockets to close; the 113 and 118
                // events report the actual closing later.
                strRtnCode = "103";
                strMsg = "登出成功";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("登出成功");
            }
            catch (Exception ex)
            {
                strRtnCode = "999";
                strMsg = "其他錯誤";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("Logout Error", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 檢查國外期連線狀態
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFCheckConnect(out string strMsg)
        {
            string strRtnCode = "";

            try
            {
                #region H3 Codes

                // Returns "102" only when both foreign sockets are connected and logged in.
                // Otherwise the first missing piece decides the code, checked in this order: order
                // connection (210), receive connection (214), order login (211). Anything else
                // means the receive login is missing (215).
                if (isFFOrderConnect && isFFReceiveConnect && isFFOrderLogin && isFFReceiveLogin)
                {
                    strRtnCode = "102";
                    strMsg = "登入成功";
                }
                else if (!isFFOrderConnect)
                {
                    strRtnCode = "210";
                    strMsg = "下單連線中斷";
                }
                else if (!isFFReceiveConnect)
                {
                    strRtnCode = "214";
                    strMsg = "回報連線中斷";
                }
                else if (!isFFOrderLogin)
                {
                    strRtnCode = "211";
                    strMsg = "下單登入驗證失敗";
                }
                else
                {
                    // Reached only when both connections are up and the order login succeeded, so
                    // the receive login must be the missing piece.
                    strRtnCode = "215";
                    strMsg = "回報登入驗證失敗";
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                strRtnCode = "999";
                strMsg = "其他錯誤";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("其他錯誤", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 檢查國內期連線狀態
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FCheckConnect(out string strMsg)
        {
            string strRtnCode = "";

            try
            {
                #region H3 Codes

                // Same priority as FFCheckConnect for the domestic sockets. The order and recover
                // methods send only when this returns "102", and they otherwise pass its code
                // straight to their caller.
                if (isFOrderConnect && isFReceiveConnect && isFOrderLogin && isFReceiveLogin)
                {
                    strRtnCode = "102";
                    strMsg = "登入成功";
                }
                else if (!isFOrderConnect)
                {
                    strRtnCode = "210";
                    strMsg = "下單連線中斷";
                }
                else if (!isFReceiveConnect)
                {
                    strRtnCode = "214";
                    strMsg = "回報連線中斷";
                }
                else if (!isFOrderLogin)
                {
                    strRtnCode = "211";
                    strMsg = "下單登入驗證失敗";
                }
                else
                {
                    strRtnCode = "215";
                    strMsg = "回報登入驗證失敗";
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                strRtnCode = "999";
                strMsg = "其他錯誤";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("其他錯誤", ex);
            }
            return strRtnCode;
        }

        #region GET API SIGNATURE STATUS
        /// <summary>
        /// 訊息簽章功能
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="strSignature"></param>
        /// <returns></returns>
        public string GetSignature(string strIDNO, string strData, out string strSignature, out string strCertNo, out string strMsg)
        {
            // Signs strData with the certificate whose subject is the ID number plus a fixed OU.
            // On success the signature and the certificate serial number come back for order tags
            // 21002 and 21003. The numeric arguments are passed to the component unchanged.
            strSignature = "";
            strCertNo = "";
            string strRtnCode = "";
            try
            {
                string strSubject = "CN=" + strIDNO + "\r\nOU=MELRATIX";
                int result = CAPI.CAPIPureSign(strData, strSubject, 524290, 65538, 128);
                // 0 is the component's success value, the same as case 0 in GetCertErrorMsg; any
                // other value leaves both out strings empty.
                if (result == 0)
                {
                    strSignature = CAPI.CAPIGetRtnSignature();
                    string cert = CAPI.CAPIGetRtnCert();
                    // The serial number comes from the certificate the component used for this
                    // signature, so it always belongs to the signature returned with it.
                    strCertNo = CAPI.CAPICertGetSerialNumber(cert, 0);
                    strRtnCode = "120";
                    strMsg = "簽章成功";
                }
                else
                {
                    // On a nonzero result only the code "220" reaches the caller; the readable
                    // reason goes to the log through GetCertErrorMsg.
                    strRtnCode = "220";
                    strMsg = "簽章失敗";
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("簽章錯誤原因：" + GetCertErrorMsg(result));
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "220";
                strMsg = "簽章失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("簽章失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 取得憑證狀態
        /// </summary>
        /// <param name="strIDNO"></param>
        /// <param name="strStartDate"></param>
        /// <param name="strExpireDate"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string GetCertStatus(string strIDNO, out string strStartDate, out string strExpireDate, out string strMsg)
        {
            // The ID is trimmed and upper-cased before it goes into the subject, so callers may
            // pass it in any case or with spaces.
            strIDNO = strIDNO.Trim().ToUpper();
            strStartDate = "";
            strExpireDate = "";
            string strRtnCode = "";
            try
            {
                string strSubject = "CN=" + strIDNO + "\r\nOU=MELRATIX";
                // The lookup returns the certificate text, and the error code is read separately
                // right after it on the same CAPI instance, so these two calls must stay adjacent.
                string cert = CAPI.CAPI_XGetUserCertificate("", strSubject, 524290, 128);
                int result = CAPI.GetErrorCode();

                if (result == 0)
                {
                    #region 取得憑證有效起、迄時間
                    // Start and end times come back as digit strings that the next two statements
                    // slice by position.
                    strStartDate = CAPI.CAPICertGetNotBefore(cert, 0);
                    strExpireDate = CAPI.CAPICertGetNotAfter(cert, 0);
                    // Characters 0-3 are the year, 4-5 the month, 6-7 the day, 8-9 the hour, 10-11
                    // the minute and 12-13 the second, giving "yyyy/MM/dd HH:mm:ss". A value
                    // shorter than 14 characters throws, and the catch returns "999".
                    strStartDate = strStartDate.Substring(0, 4) + "/" + strStartDate.Substring(4, 2) + "/" + strStartDate.Substring(6, 2) + " " + strStartDate.Substring(8, 2) + ":" + strStartDate.Substring(10, 2) + ":" + strStartDate.Substring(12, 2);
                    strExpireDate = strExpireDate.Substring(0, 4) + "/" + strExpireDate.Substring(4, 2) + "/" + strExpireDate.Substring(6, 2) + " " + strExpireDate.Substring(8, 2) + ":" + strExpireDate.Substring(10, 2) + ":" + strExpireDate.Substring(12, 2);
                    #endregion
                    strRtnCode = "000";
                    // Callers test the message text "成功" rather than the return code, so this
                    // exact string is part of the contract with IsCertValid, LoginSubAccount and
                    // the account queries.
                    strMsg = "成功";
                }
                else
                {
                    // On a nonzero component code the message is the readable reason, so callers
                    // comparing it with "成功" treat the certificate as unusable.
                    strRtnCode = "999";
                    strMsg = GetCertErrorMsg(result);
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("取得憑證狀態失敗：" + strMsg);
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "999";
                strMsg = "取得憑證狀態失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("取得憑證狀態失敗", ex);
            }

            return strRtnCode;
        }

        /// <summary>
        /// 憑證是否在有效期間內(同母子帳登入的憑證認證)
        /// </summary>
        /// <param name="strIDNO"></param>
        /// <returns></returns>
        private bool IsCertValid(string strIDNO)
        {
            // Same inclusive today-between-dates test as LoginSubAccount. On a failed lookup the
            // message is not "成功", and the short-circuit skips parsing the empty date strings.
            DateTime dtNow = DateTime.Today;//今日時間
            string dtstart = ""; string dtend = ""; string cacheResult = "";
            GetCertStatus(strIDNO, out dtstart, out dtend, out cacheResult);
            return cacheResult.Equals("成功") && DateTime.Compare(dtNow, DateTime.Parse(dtstart).Date) >= 0 && DateTime.Compare(DateTime.Parse(dtend).Date, dtNow) >= 0;
        }

        /// <summary>
        /// 取得錯誤訊息
        /// </summary>
        /// <param name="ErrorCode"></param>
        /// <returns></returns>
        public string GetCertErrorMsg(int ErrorCode)
        {
            // Maps the component's numeric result to "[code] text". 0 gives the text alone, and an
            // unlisted code gives a generic pointer to the component manual without the number.
            string strMsg = "";
            switch (ErrorCode)
            {
                case 0:
                    strMsg = "完成";
                    break;

                case 5001:
                    strMsg = "[" + ErrorCode + "] " + "一般性錯誤";
                    break;

                case 5002:
                    strMsg = "[" + ErrorCode + "] " + "記憶體配置錯誤";
                    break;

                case 5003:
                    strMsg = "[" + ErrorCode + "] " + "Buffer too small";
                    break;

                case 5005:
                    strMsg = "[" + ErrorCode + "] " + "參數錯誤";
                    break;

                case 5006:
                    strMsg = "[" + ErrorCode + "] " + "Invalid handle";
                    break;

                case 5007:
                    strMsg = "[" + ErrorCode + "] " + "元件已過期";
                    break;

                case 5008:
                    strMsg = "[" + ErrorCode + "] " + "Base64 Encoding/Decoding Error";
                    break;

                case 5010:
                    strMsg = "[" + ErrorCode + "] " + "找不到符合憑證";
                    break;

                case 5011:
                    strMsg = "[" + ErrorCode + "] " + "憑證已過期";
                    break;

                case 5012:
                    strMsg = "[" + ErrorCode + "] " + "憑證尚未有效";
                    break;

                case 5014:
                    strMsg = "[" + ErrorCode + "] " + "憑證主旨比對錯誤";
                    break;

                case 5015:
                    strMsg = "[" + ErrorCode + "] " + "找不到憑證發行者";
                    break;

                case 5016:
                    strMsg = "[" + ErrorCode + "] " + "憑證簽章值無效";
                    break;

                case 5017:
                    strMsg = "[" + ErrorCode + "] " + "錯誤的金鑰使用方式";
                    break;

                // These revocation-related codes share one message; the code in brackets still
                // tells them apart.
                case 5020:
                case 5021:
                case 5022:
                case 5023:
                case 5024:
                case 5025:
                case 5026:
                case 5028:
                    strMsg = "[" + ErrorCode + "] " + "憑證已撤銷";
                    break;

                case 5030:
                    strMsg = "[" + ErrorCode + "] " + "CRL 已過期";
                    break;

                case 5031:
                    strMsg = "[" + ErrorCode + "] " + "CRL 尚未有效";
                    break;

                case 5032:
                    strMsg = "[" + ErrorCode + "] " + "找不到 CRL ";
                    break;

                case 5034:
                    strMsg = "[" + ErrorCode + "] " + "CRL 的簽章值錯誤 ";
                    break;

                case 5036:
                    strMsg = "[" + ErrorCode + "] " + "資料的簽章值錯誤 ";
                    break;

                case 5037:
                    strMsg = "[" + ErrorCode + "] " + "簽章的原文錯誤 ";
                    break;

                case 5038:
                    strMsg = "[" + ErrorCode + "] " + "圖形驗證碼錯誤 ";
                    break;

                case 5040:
                    strMsg = "[" + ErrorCode + "] " + "錯誤的憑證格式 ";
                    break;

                case 5041:
                    strMsg = "[" + ErrorCode + "] " + "錯誤的 CRL 格式 ";
                    break;

                case 5042:
                    strMsg = "[" + ErrorCode + "] " + "錯誤的 PKCS#7 格式 ";
                    break;

                case 5050:
                    strMsg = "[" + ErrorCode + "] " + "找不到指定物件 ";
                    break;

                case 5071:
                    strMsg = "[" + ErrorCode + "] " + "密碼不正確 ";
                    break;

                case 5204:
                    strMsg = "[" + ErrorCode + "] " + "找不到私密金鑰 ";
                    break;

                case 5205:
                    strMsg = "[" + ErrorCode + "] " + "憑證無法匯出 ";
                    break;

                case 5206:
                    strMsg = "[" + ErrorCode + "] " + "權限不足 ";
                    break;

                case 5902:
                    strMsg = "[" + ErrorCode + "] " + "找不到檔案 ";
                    break;

                case 5906:
                    strMsg = "[" + ErrorCode + "] " + "沒有權限存取 ";
                    break;

                case 9005:
                    strMsg = "[" + ErrorCode + "] " + "此 PKCS#11 不支援此 Function ";
                    break;

                case 9006:
                    strMsg = "[" + ErrorCode + "] " + "PKCS#11 參數錯誤 ";
                    break;

                case 9039:
                case 9040:
                    strMsg = "[" + ErrorCode + "] " + "PKCS#11 Pin 碼錯誤 ";
                    break;

                case 9043:
                    strMsg = "[" + ErrorCode + "] " + "PKCS#11 Pin Lock ";
                    break;

                case 9100:
                    strMsg = "[" + ErrorCode + "] " + "物件不存在 ";
                    break;

                case 9101:
                    strMsg = "[" + ErrorCode + "] " + "物件已存在 ";
                    break;

                case 9102:
                    strMsg = "[" + ErrorCode + "] " + "物件發生問題(可能是因為一個以上) ";
                    break;

                case 9110:
                case 9111:
                    strMsg = "[" + ErrorCode + "] " + "Load Library 失敗 ";
                    break;

                case 9112:
                    strMsg = "[" + ErrorCode + "] " + "找不到 slot ";
                    break;

                // Unlisted codes lose their number in the text, so the log line from GetSignature
                // or GetCertStatus does not show which code occurred.
                default:
                    strMsg = "其他錯誤,請參考元件手冊";
                    break;
            }

            return strMsg;
        }
        #endregion

        #region Order API Request Signature

        /// <summary>
        /// 國內期新單
        /// </summary>
        /// <param name="order"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderNew(FOrderNew order, out string strMsg, ref string GUID)
        {
            // Checks run in order: the cached certificate flag ("221"), the socket status (its own
            // code returned as is), then the branch/account pair against the logged-in account
            // list. Only after that is the order signed, assembled and queued. "121" means queued
            // for DoFOrderSend, not accepted by the server.
            string strRtnCode = "";
            try
            {
                #region 憑證認證
                if (!isCertValid)
                {
                    strRtnCode = "221";
                    strMsg = "新單送出失敗，憑證未授權";
                    return strRtnCode;
                }
                #endregion

                // Any result other than "102" falls through and is returned with FCheckConnect's
                // message, for example "210" while the order socket is down.
                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    // The pair must match comma fields 3 and 4 of one line from the order login
                    // reply; a miss gives "221" with the unauthorized-account text.
                    if (this.CheckFAccount(order.bhno, order.cseq))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期新單功能 呼叫");

                        string strP = "";
                        // The price travels unsigned, with its sign in tag 20004: a positive price
                        // gives "+", and zero or a negative price gives "-" with the magnitude, so
                        // -50 becomes "-" and 50.
                        if (order.price > 0)
                        {
                            strP = "+";
                        }
                        else
                        {
                            strP = "-";
                            order.price = -order.price;
                        }

                        // {0} is filled by ComposeFIX with the five-digit Big5 byte length of the
                        // body, giving the inner header of the plaintext message.
                        string strHead = "8=Melratix|9={0}";
                        string strBody = "";
                        // The lock spans the read-or-fill of the shared signature cache and the
                        // body build, so concurrent callers using this lock do not interleave
                        // those steps.
                        lock (lockFOrderNew)
                        {
                            string strVerifyPlain = "";
                            string strVerifySignature = "";
                            string strVerifyCertNo = "";
                            string ApplyVerifyMode = "";

                            // Tag 10000 carries "Verify" after SetApplyVerifyMode(true) and "Z"
                            // otherwise; only new orders send the mode, and amendments always send
                            // "Z".
                            if (!g_isVerifyMode)
                            {
                                ApplyVerifyMode = "Z";
                            }
                            else
                            {
                                ApplyVerifyMode = "Verify";
                            }


                            //設定了簽章加強
                            if (!isFSignEnhance)
                            {
                                //簽章，原本的方式
                                strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                // Plaintext is branch, account, commodity, side, quantity, sign
                                // and unsigned price joined by commas. The same text goes in tag
                                // 21001 next to its signature in 21002.
                                GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);
                            }
                            else
                            {
                                //看看紀錄有沒有，有的話使用紀錄的
                                if (F_EnhancePlainText != "")
                                {
                                    // With enhancement on, the first signature after login or
                                    // after a clearing report is reused, so later orders carry
                                    // that earlier order's plaintext in tag 21001, not their own.
                                    strVerifyPlain = F_EnhancePlainText;
                                    strVerifySignature = F_EnhanceSignature;
                                    strVerifyCertNo = F_EnhanceCertNO;
                                }
                                else
                                {
                                    //簽章，原本的方式
                                    strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                    GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);

                                    // Filling the cache here makes later enhanced orders skip
                                    // GetSignature; the domestic receive worker and Logout empty
                                    // these fields.
                                    F_EnhancePlainText = strVerifyPlain;
                                    F_EnhanceSignature = strVerifySignature;
                                    F_EnhanceCertNO = strVerifyCertNo;
                                }
                            }
                            // A fresh GUID goes in tag 20103 and back to the caller through the
                            // ref parameter. In these outgoing orders tag 20103 is a request id,
                            // whereas in 35=A replies the same tag holds the session key.
                            GUID = System.Guid.NewGuid().ToString();

                            strBody += "|35=01";
                            // Tag 52 holds the local send time to the millisecond and tag 60 the
                            // local trade date; both use the client clock.
                            strBody += "|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff");
                            strBody += "|11=00000000000";
                            strBody += "|20103=" + GUID;
                            strBody += "|60=" + DateTime.Now.ToString("yyyyMMdd");
                            strBody += "|50=" + order.bhno;
                            strBody += "|1=" + order.cseq;
                            strBody += "|56=" + order.mtype;
                            strBody += "|20003=" + order.sflag;
                            strBody += "|55=" + order.commo;
                            strBody += "|59=" + order.fir;
                            strBody += "|77=" + order.rtype;
                            strBody += "|40=" + order.otype;
                            strBody += "|54=" + order.bs;
                            strBody += "|38=" + order.qty;
                            strBody += "|20004=" + strP;
                            strBody += "|44=" + order.price;
                            // The fields after this one carry the signature block: 21001
                            // plaintext, 21002 signature, 21003 certificate serial number and
                            // 21004 the logged-in ID.
                            strBody += "|10000=" + ApplyVerifyMode;//送VeriObj相關參數
                            strBody += "|20001=";
                            strBody += "|21001=" + strVerifyPlain;
                            strBody += "|21002=" + strVerifySignature;
                            strBody += "|21003=" + strVerifyCertNo;
                            strBody += "|21004=" + IDNO;
                            strBody += "|20000=000.000.000.000";
                            strBody += "|21000=Y";
                            strBody += "|20050=";
                        }
                        // ComposeFIX adds the plaintext header. DoFOrderSend later encrypts the
                        // whole string with the current order transform and adds the outer header.
                        myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "121";
                        strMsg = "新單送出成功";
                    }
                    else
                    {
                        strRtnCode = "221";
                        strMsg = "新單送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "221";
                strMsg = "新單送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("新單送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期改量
        /// </summary>
        /// <param name="order"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderChangeQty(FOrderChangeQty order, out string strMsg, ref string GUID)
        {
            // Same checks and signing as the new-order method, but with message type 02. Tags 41
            // and 37 carry the caller's netno and dseq, the identifiers of the existing order.
            // Success and failure codes are 122 and 222, except the certificate failure, which
            // reuses 221.
            string strRtnCode = "";
            try
            {
                #region 憑證認證
                if (!isCertValid)
                {
                    strRtnCode = "221";
                    strMsg = "改量送出失敗，憑證未授權";
                    return strRtnCode;
                }
                #endregion

                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    if (this.CheckFAccount(order.bhno, order.cseq))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期改量功能 呼叫");

                        string strP = "";
                        if (order.price > 0)
                        {
                            strP = "+";
                        }
                        else
                        {
                            strP = "-";
                            order.price = -order.price;
                        }

                        string strHead = "8=Melratix|9={0}";
                        string strBody = "";
                        lock (lockFOrderChangeQty)
                        {
                            string strVerifyPlain = "";
                            string strVerifySignature = "";
                            string strVerifyCertNo = "";

                            //設定了簽章加強
                            if (!isFSignEnhance)
                            {
                                //簽章，原本的方式
                                strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);
                            }
                            else
                            {
                                //看看紀錄有沒有，有的話使用紀錄的
                                if (F_EnhancePlainText != "")
                                {
                                    strVerifyPlain = F_EnhancePlainText;
                                    strVerifySignature = F_EnhanceSignature;
                                    strVerifyCertNo = F_EnhanceCertNO;
                                }
                                else
                                {
                                    //簽章，原本的方式
                                    strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                    GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);

                                    F_EnhancePlainText = strVerifyPlain;
                                    F_EnhanceSignature = strVerifySignature;
                                    F_EnhanceCertNO = strVerifyCertNo;
                                }
                            }
                            // A new GUID is generated for each amendment, so every request gets
                            // its own tag 20103 value even when it targets the same order.
                            GUID = System.Guid.NewGuid().ToString();

                            strBody += "|35=02";
                            strBody += "|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff");
                            strBody += "|11=00000000000";
                            strBody += "|20103=" + GUID;
                            strBody += "|60=" + DateTime.Now.ToString("yyyyMMdd");
                            // Tags 41 and 37 point the amendment at an existing order; they go out
                            // exactly as the caller set them.
                            strBody += "|41=" + order.netno;
                            strBody += "|37=" + order.dseq;
                            strBody += "|50=" + order.bhno;
                            strBody += "|1=" + order.cseq;
                            strBody += "|56=" + order.mtype;
                            strBody += "|20003=" + order.sflag;
                            strBody += "|55=" + order.commo;
                            strBody += "|59=" + order.fir;
                            strBody += "|77=" + order.rtype;
                            strBody += "|40=" + order.otype;
                            strBody += "|54=" + order.bs;
                            strBody += "|38=" + order.qty;
                            strBody += "|20004=" + strP;
                            strBody += "|44=" + order.price;
                            // Fixed "Z" here: unlike new orders, amendments ignore the
                            // apply-verify mode.
                            strBody += "|10000=Z";
                            strBody += "|20001=";
                            strBody += "|21001=" + strVerifyPlain;
                            strBody += "|21002=" + strVerifySignature;
                            strBody += "|21003=" + strVerifyCertNo;
                            strBody += "|21004=" + IDNO;
                            strBody += "|20000=000.000.000.000";
                            strBody += "|21000=Y";
                            strBody += "|20050=";
                        }
                        // The amendment waits in the same queue as new orders, so DoFOrderSend
                        // writes requests in the order they were queued.
                        myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "122";
                        strMsg = "改量送出成功";
                    }
                    else
                    {
                        strRtnCode = "222";
                        strMsg = "改量送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "222";
                strMsg = "改量送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("改量送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期改價
        /// </summary>
        /// <param name="order"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderChangePrice(FOrderChangePrice order, out string strMsg, ref string GUID)
        {
            // Identical to the quantity change except for message type 06. It also returns 122 and
            // 222, so callers cannot tell price and quantity results apart by code.
            string strRtnCode = "";
            try
            {
                #region 憑證認證
                if (!isCertValid)
                {
                    strRtnCode = "221";
                    strMsg = "改價送出失敗，憑證未授權";
                    return strRtnCode;
                }
                #endregion

                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    if (this.CheckFAccount(order.bhno, order.cseq))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期改價功能 呼叫");

                        string strP = "";
                        if (order.price > 0)
                        {
                            strP = "+";
                        }
                        else
                        {
                            strP = "-";
                            order.price = -order.price;
                        }

                        string strHead = "8=Melratix|9={0}";
                        string strBody = "";
                        // Locks its own field around the signature cache, the same pattern as the
                        // other three domestic order builders.
                        lock (lockFOrderChangePrice)
                        {
                            string strVerifyPlain = "";
                            string strVerifySignature = "";
                            string strVerifyCertNo = "";

                            //設定了簽章加強
                            if (!isFSignEnhance)
                            {
                                //簽章，原本的方式
                                strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);
                            }
                            else
                            {
                                //看看紀錄有沒有，有的話使用紀錄的
                                if (F_EnhancePlainText != "")
                                {
                                    strVerifyPlain = F_EnhancePlainText;
                                    strVerifySignature = F_EnhanceSignature;
                                    strVerifyCertNo = F_EnhanceCertNO;
                                }
                                else
                                {
                                    //簽章，原本的方式
                                    strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                    GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);

                                    F_EnhancePlainText = strVerifyPlain;
                                    F_EnhanceSignature = strVerifySignature;
                                    F_EnhanceCertNO = strVerifyCertNo;
                                }
                            }
                            GUID = System.Guid.NewGuid().ToString();

                            // Message type 06 is the only difference between this body and the
                            // quantity change body.
                            strBody += "|35=06";
                            strBody += "|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff");
                            strBody += "|11=00000000000";
                            strBody += "|20103=" + GUID;
                            strBody += "|60=" + DateTime.Now.ToString("yyyyMMdd");
                            strBody += "|41=" + order.netno;
                            strBody += "|37=" + order.dseq;
                            strBody += "|50=" + order.bhno;
                            strBody += "|1=" + order.cseq;
                            strBody += "|56=" + order.mtype;
                            strBody += "|20003=" + order.sflag;
                            strBody += "|55=" + order.commo;
                            strBody += "|59=" + order.fir;
                            strBody += "|77=" + order.rtype;
                            strBody += "|40=" + order.otype;
                            strBody += "|54=" + order.bs;
                            strBody += "|38=" + order.qty;
                            strBody += "|20004=" + strP;
                            strBody += "|44=" + order.price;
                            strBody += "|10000=Z";
                            strBody += "|20001=";
                            strBody += "|21001=" + strVerifyPlain;
                            strBody += "|21002=" + strVerifySignature;
                            strBody += "|21003=" + strVerifyCertNo;
                            strBody += "|21004=" + IDNO;
                            strBody += "|20000=000.000.000.000";
                            strBody += "|21000=Y";
                            strBody += "|20050=";
                        }
                        myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "122";
                        strMsg = "改價送出成功";
                    }
                    else
                    {
                        strRtnCode = "222";
                        strMsg = "改價送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "222";
                strMsg = "改價送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("改價送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期刪單
        /// </summary>
        /// <param name="order"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderDelete(FOrderDelete order, out string strMsg, ref string GUID)
        {
            // Delete request with message type 03 and codes 123 and 223, or 221 for a certificate
            // failure. The price sign and signature are still computed, because the signed
            // plaintext includes price and quantity.
            string strRtnCode = "";
            try
            {
                #region 憑證認證
                if (!isCertValid)
                {
                    strRtnCode = "221";
                    strMsg = "刪單送出失敗，憑證未授權";
                    return strRtnCode;
                }
                #endregion

                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    if (this.CheckFAccount(order.bhno, order.cseq))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期刪單功能 呼叫");

                        string strP = "";
                        if (order.price > 0)
                        {
                            strP = "+";
                        }
                        else
                        {
                            strP = "-";
                            order.price = -order.price;
                        }

                        string strHead = "8=Melratix|9={0}";
                        string strBody = "";
                        // The body of a delete carries the full order description, including
                        // quantity and price, alongside tags 41 and 37.
                        lock (lockFOrderDelete)
                        {
                            string strVerifyPlain = "";
                            string strVerifySignature = "";
                            string strVerifyCertNo = "";

                            //設定了簽章加強
                            if (!isFSignEnhance)
                            {
                                //簽章，原本的方式
                                strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);
                            }
                            else
                            {
                                //看看紀錄有沒有，有的話使用紀錄的
                                if (F_EnhancePlainText != "")
                                {
                                    strVerifyPlain = F_EnhancePlainText;
                                    strVerifySignature = F_EnhanceSignature;
                                    strVerifyCertNo = F_EnhanceCertNO;
                                }
                                else
                                {
                                    //簽章，原本的方式
                                    strVerifyPlain = order.bhno + "," + order.cseq + "," + order.commo + "," + order.bs + "," + order.qty + "," + strP + "," + order.price;
                                    GetSignature(IDNO, strVerifyPlain, out strVerifySignature, out strVerifyCertNo, out strMsg);

                                    F_EnhancePlainText = strVerifyPlain;
                                    F_EnhanceSignature = strVerifySignature;
                                    F_EnhanceCertNO = strVerifyCertNo;
                                }
                            }
                            GUID = System.Guid.NewGuid().ToString();

                            // Message type 03 marks a delete; the rest of the field layout matches
                            // new orders and amendments.
                            strBody += "|35=03";
                            strBody += "|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff");
                            strBody += "|11=00000000000";
                            strBody += "|20103=" + GUID;
                            strBody += "|60=" + DateTime.Now.ToString("yyyyMMdd");
                            strBody += "|41=" + order.netno;
                            strBody += "|37=" + order.dseq;
                            strBody += "|50=" + order.bhno;
                            strBody += "|1=" + order.cseq;
                            strBody += "|56=" + order.mtype;
                            strBody += "|20003=" + order.sflag;
                            strBody += "|55=" + order.commo;
                            strBody += "|59=" + order.fir;
                            strBody += "|77=" + order.rtype;
                            strBody += "|40=" + order.otype;
                            strBody += "|54=" + order.bs;
                            strBody += "|38=" + order.qty;
                            strBody += "|20004=" + strP;
                            strBody += "|44=" + order.price;
                            strBody += "|10000=Z";
                            strBody += "|20001=";
                            strBody += "|21001=" + strVerifyPlain;
                            strBody += "|21002=" + strVerifySignature;
                            strBody += "|21003=" + strVerifyCertNo;
                            strBody += "|21004=" + IDNO;
                            strBody += "|20000=000.000.000.000";
                            strBody += "|21000=Y";
                            strBody += "|20050=";
                        }
                        myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        // "123" means the delete request is queued; the server's outcome arrives
                        // later through OnFOrderReport.
                        strRtnCode = "123";
                        strMsg = "刪單送出成功";
                    }
                    else
                    {
                        strRtnCode = "223";
                        strMsg = "刪單送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "223";
                strMsg = "刪單送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("刪單送出失敗", ex);
            }
            return strRtnCode;
        }
        #endregion

        #region Order API Request FIX String

        /// <summary>
        /// 國內期新單(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderNew(string strOrder, out string strMsg)
        {
            // Takes a caller-built tag string and wraps it with message type, send time and fixed
            // tags. Certificate status comes from dicFAccountID, keyed by the trimmed tag 1 value,
            // so FQueryAccountInfo must have run; until then the null map throws and the catch
            // returns "221".
            string strRtnCode = "";
            try
            {
                bool isCertOK = false;
                // Only tag 1 is read back from the parsed string; the raw string goes into the
                // body unchanged, so any signature fields the caller needs must already be in it.
                Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                if (dicOrder.ContainsKey(1))
                    if (dicFAccountID.ContainsKey(dicOrder[1].Trim()))
                        isCertOK = dicFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                // An account missing from the map, or marked "N", is refused with the certificate
                // text before the connection check.
                if (!isCertOK)
                {
                    strRtnCode = "221";
                    strMsg = "新單送出失敗，憑證未授權";
                    return strRtnCode;
                }

                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期新單功能 呼叫");
                    string strHead = "8=Melratix|9={0}";
                    string strBody = "|35=01|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=00000000000|" + strOrder + "|20000=000.000.000.000|21000=Y";
                    strBody += "|20050=";
                    // Queued like the signed variant; DoFOrderSend encrypts and writes it with
                    // whatever order transform is current.
                    myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                    strRtnCode = "121";
                    strMsg = "新單送出成功";
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "221";
                strMsg = "新單送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("新單送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期改量(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderChangeQty(string strOrder, out string strMsg)
        {
            // Quantity change built from a caller string: certificate map check on tag 1, then the
            // socket check, then the account list check on tags 50 and 1.
            string strRtnCode = "";
            try
            {
                bool isCertOK = false;
                Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                if (dicOrder.ContainsKey(1))
                    if (dicFAccountID.ContainsKey(dicOrder[1].Trim()))
                        isCertOK = dicFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                if (!isCertOK)
                {
                    strRtnCode = "221";
                    strMsg = "改量送出失敗，憑證未授權";
                    return strRtnCode;
                }

                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    // Tags 50 and 1 must both be present; a missing tag 50 throws
                    // KeyNotFoundException and ends in the "222" catch. The account check compares
                    // trimmed inputs with the login reply fields.
                    if (CheckFAccount(dicOrder[50], dicOrder[1]))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期改量功能 呼叫");
                        string strHead = "8=Melratix|9={0}";
                        // Message type 02 prefix; the caller supplies tags such as 41 and 37
                        // inside strOrder.
                        string strBody = "|35=02|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=00000000000|" + strOrder + "|20000=000.000.000.000|21000=Y";
                        strBody += "|20050=";
                        myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "122";
                        strMsg = "改量送出成功";
                    }
                    else
                    {
                        strRtnCode = "222";
                        strMsg = "改量送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "222";
                strMsg = "改量送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("改量送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期改價(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderChangePrice(string strOrder, out string strMsg)
        {
            // Price change from a caller string, the same flow as the quantity change but with
            // message type 06 and the same 122/222 codes.
            string strRtnCode = "";
            try
            {
                bool isCertOK = false;
                Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                if (dicOrder.ContainsKey(1))
                    if (dicFAccountID.ContainsKey(dicOrder[1].Trim()))
                        isCertOK = dicFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                if (!isCertOK)
                {
                    strRtnCode = "221";
                    strMsg = "改價送出失敗，憑證未授權";
                    return strRtnCode;
                }

                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    // Same tag 50 and tag 1 lookup; branch and account must match one line of the
                    // domestic order login reply.
                    if (CheckFAccount(dicOrder[50], dicOrder[1]))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期改價功能 呼叫");
                        string strHead = "8=Melratix|9={0}";
                        string strBody = "|35=06|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=00000000000|" + strOrder + "|20000=000.000.000.000|21000=Y";
                        strBody += "|20050=";
                        myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "122";
                        strMsg = "改價送出成功";
                    }
                    else
                    {
                        strRtnCode = "222";
                        strMsg = "改價送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "222";
                strMsg = "改價送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("改價送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期刪單(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderDelete(string strOrder, out string strMsg)
        {
            // Delete from a caller string, with message type 03 and codes 123/223; the certificate
            // failure still returns 221.
            string strRtnCode = "";
            try
            {
                bool isCertOK = false;
                Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                if (dicOrder.ContainsKey(1))
                    if (dicFAccountID.ContainsKey(dicOrder[1].Trim()))
                        isCertOK = dicFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                if (!isCertOK)
                {
                    strRtnCode = "221";
                    strMsg = "刪單送出失敗，憑證未授權";
                    return strRtnCode;
                }

                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    // An unauthorized pair returns "223" without queuing anything.
                    if (CheckFAccount(dicOrder[50], dicOrder[1]))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期刪單功能 呼叫");
                        string strHead = "8=Melratix|9={0}";
                        string strBody = "|35=03|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=00000000000|" + strOrder + "|20000=000.000.000.000|21000=Y";
                        strBody += "|20050=";
                        myFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "123";
                        strMsg = "刪單送出成功";
                    }
                    else
                    {
                        strRtnCode = "223";
                        strMsg = "刪單送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "223";
                strMsg = "刪單送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("刪單送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期新單(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFOrderNew(string strOrder, out string strMsg)
        {
            // Foreign orders: a master-account login is refused with "250" before any parsing.
            // Otherwise the flow matches the domestic FIX variants, using dicFFAccountID from
            // FFQueryAccountInfo and the foreign socket checks.
            string strRtnCode = "";
            try
            {
                if (!isMasterAccount)
                {
                    bool isCertOK = false;
                    // dicOrder is declared inside this branch, so the master-account path never
                    // parses the string.
                    Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                    if (dicOrder.ContainsKey(1))
                        if (dicFFAccountID.ContainsKey(dicOrder[1].Trim()))
                            isCertOK = dicFFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                    if (!isCertOK)
                    {
                        strRtnCode = "221";
                        strMsg = "新單送出失敗，憑證未授權";
                        return strRtnCode;
                    }

                    // Foreign socket status is checked after the certificate map, so an
                    // unauthorized account gets "221" even while disconnected.
                    strRtnCode = FFCheckConnect(out strMsg);
                    if (strRtnCode == "102")
                    {
                        if (CheckFFAccount(dicOrder[50], dicOrder[1]))
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國外期新單功能 呼叫");
                            string strHead = "8=Melratix|9={0}";
                            // Foreign bodies use a six-digit tag 11 and add fixed tags 20033
                            // (empty) and 20034; there is no tag 20050 as in domestic messages.
                            string strBody = "|35=01|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=000000|" + strOrder + "|20033=|20000=000.000.000.000|20034=0000000000|21000=Y";
                            // Goes to the foreign send queue, which DoFFOrderSend drains with the
                            // foreign order transform.
                            myFFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                            strRtnCode = "121";
                            strMsg = "新單送出成功";
                        }
                        else
                        {
                            strRtnCode = "221";
                            strMsg = "新單送出失敗，下單帳號未授權";
                        }
                    }
                }
                else
                {
                    strRtnCode = "250";
                    strMsg = "母帳不能使用下單功能";
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "221";
                strMsg = "新單送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("新單送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期改量(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFOrderChangeQty(string strOrder, out string strMsg)
        {
            // Foreign quantity change: same gates as the foreign new order, with message type 02
            // and codes 122/222.
            string strRtnCode = "";
            try
            {
                if (!isMasterAccount)
                {
                    bool isCertOK = false;
                    Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                    if (dicOrder.ContainsKey(1))
                        if (dicFFAccountID.ContainsKey(dicOrder[1].Trim()))
                            isCertOK = dicFFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                    if (!isCertOK)
                    {
                        strRtnCode = "221";
                        strMsg = "改量送出失敗，憑證未授權";
                        return strRtnCode;
                    }

                    strRtnCode = FFCheckConnect(out strMsg);
                    if (strRtnCode == "102")
                    {
                        if (CheckFFAccount(dicOrder[50], dicOrder[1]))
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國外期改量功能 呼叫");
                            string strHead = "8=Melratix|9={0}";
                            // Amendments also send tags 20040 and 20042 as 0; the delete variant
                            // sends 20041 in place of 20040.
                            string strBody = "|35=02|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=000000|" + strOrder + "|20033=|20000=000.000.000.000|20040=0|20042=0|20034=0000000000|21000=Y";
                            myFFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                            strRtnCode = "122";
                            strMsg = "改量送出成功";
                        }
                        else
                        {
                            strRtnCode = "222";
                            strMsg = "改量送出失敗，下單帳號未授權";
                        }
                    }
                }
                else
                {
                    strRtnCode = "250";
                    strMsg = "母帳不能使用下單功能";
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "222";
                strMsg = "改量送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("改量送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期改價(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFOrderChangePrice(string strOrder, out string strMsg)
        {
            // Foreign price change: message type 06, otherwise the same body and codes as the
            // foreign quantity change.
            string strRtnCode = "";
            try
            {
                if (!isMasterAccount)
                {
                    bool isCertOK = false;
                    Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                    if (dicOrder.ContainsKey(1))
                        if (dicFFAccountID.ContainsKey(dicOrder[1].Trim()))
                            isCertOK = dicFFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                    if (!isCertOK)
                    {
                        strRtnCode = "221";
                        strMsg = "改價送出失敗，憑證未授權";
                        return strRtnCode;
                    }

                    strRtnCode = FFCheckConnect(out strMsg);
                    if (strRtnCode == "102")
                    {
                        if (CheckFFAccount(dicOrder[50], dicOrder[1]))
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國外期改價功能 呼叫");
                            string strHead = "8=Melratix|9={0}";
                            string strBody = "|35=06|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=000000|" + strOrder + "|20033=|20000=000.000.000.000|20040=0|20042=0|20034=0000000000|21000=Y";
                            myFFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                            strRtnCode = "122";
                            strMsg = "改價送出成功";
                        }
                        else
                        {
                            strRtnCode = "222";
                            strMsg = "改價送出失敗，下單帳號未授權";
                        }
                    }
                }
                else
                {
                    strRtnCode = "250";
                    strMsg = "母帳不能使用下單功能";
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "222";
                strMsg = "改價送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("改價送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期刪單(FIX字串)
        /// </summary>
        /// <param name="strOrder"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFOrderDelete(string strOrder, out string strMsg)
        {
            // Foreign delete: message type 03, fixed tags 20041 and 20042 as 0, codes 123 and 223.
            string strRtnCode = "";
            try
            {
                if (!isMasterAccount)
                {
                    bool isCertOK = false;
                    Dictionary<uint, string> dicOrder = ParseFIX(strOrder);
                    if (dicOrder.ContainsKey(1))
                        if (dicFFAccountID.ContainsKey(dicOrder[1].Trim()))
                            isCertOK = dicFFAccountID[dicOrder[1].Trim()].Trim() == "Y";
                    if (!isCertOK)
                    {
                        strRtnCode = "221";
                        strMsg = "刪單送出失敗，憑證未授權";
                        return strRtnCode;
                    }

                    strRtnCode = FFCheckConnect(out strMsg);
                    if (strRtnCode == "102")
                    {
                        if (CheckFFAccount(dicOrder[50], dicOrder[1]))
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國外期刪單功能 呼叫");
                            string strHead = "8=Melratix|9={0}";
                            string strBody = "|35=03|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") + "|11=000000|" + strOrder + "|20033=|20000=000.000.000.000|20041=0|20042=0|20034=0000000000|21000=Y";
                            myFFOrderSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                            strRtnCode = "123";
                            strMsg = "刪單送出成功";
                        }
                        else
                        {
                            strRtnCode = "223";
                            strMsg = "刪單送出失敗，下單帳號未授權";
                        }
                    }
                }
                else
                {
                    strRtnCode = "250";
                    strMsg = "母帳不能使用下單功能";
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "223";
                strMsg = "刪單送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("刪單送出失敗", ex);
            }
            return strRtnCode;
        }
        #endregion

        /// <summary>
        /// 國內期回補
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strSeqStart"></param>
        /// <param name="strSeqEnd"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FOrderRecover(string strBhno, string strCseq, string strSeqStart, string strSeqEnd, out string strMsg)
        {
            // Requests a replay of reports for one account: message type 2 with tags 7 and 16
            // taken as given and not validated. It goes through the receive socket's send queue,
            // which BKW_FReceive_DoWork drains each pass, so it only leaves while that worker is
            // connected.
            string strRtnCode = "";

            try
            {
                strRtnCode = FCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    if (this.CheckFAccount(strBhno, strCseq))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國內期回補功能 呼叫");
                        string strHead = "8=Melratix|9={0}";
                        // No timestamp or signature here; the plaintext is just type, branch,
                        // account and the sequence range.
                        string strBody = "|35=2|50=" + strBhno + "|1=" + strCseq + "|7=" + strSeqStart + "|16=" + strSeqEnd;
                        // Queued for the receive socket, not the order socket, so it is encrypted
                        // with the receive transform.
                        myFReceiveSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "124";
                        strMsg = "回補送出成功";
                    }
                    else
                    {
                        strRtnCode = "224";
                        strMsg = "回補送出失敗，帳號未授權";
                    }

                }
            }
            catch (Exception ex)
            {
                strRtnCode = "224";
                strMsg = "回補送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("回補送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 設定Log根目錄
        /// </summary>
        /// <param name="path"></param>
        public void SetLogRootPath(string path)
        {
            // Changes the current directory of the whole process, not just for logging, so later
            // relative paths resolve against path, including the config file name below.
            Directory.SetCurrentDirectory(path);
            // Publishes the path as the log4net global property "root", which the configuration
            // can reference.
            log4net.GlobalContext.Properties["root"] = path;
            // Loads the configuration from the new current directory; calling this again replaces
            // the previous log4net setup.
            log4net.Config.XmlConfigurator.Configure(new FileInfo("Clog4net.config"));
        }

        /// <summary>
        /// 遮蔽登入電文中的密碼欄位，及登入回應(35=A)中的加密金鑰(20103)
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static string MaskLoginPassword(string message)
        {
            // The session key in tag 20103 is masked only in login messages (those containing
            // "|35=A|"); order messages use the same tag for the request GUID, which stays
            // readable. "|35=A|20101=0|20103=k" becomes "|35=A|20101=0|20103=****".
            if (message.Contains("|35=A|")) message = Regex.Replace(message, @"\|20103=[^|]*", "|20103=****");
            // Each "|554=" value up to the next '|' becomes "****", so logged login messages show
            // no password hash; a message without the tag is returned unchanged.
            return Regex.Replace(message, @"\|554=[^|]*", "|554=****");
        }

        #region Component Designer generated code

        /// <summary>
        /// Standard designer disposal; only the component container is released here, and the
        /// sockets are closed by the workers' completion handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: every worker reports progress, because all status flows through
        /// ReportProgress codes that the ProgressChanged handlers turn into events. Cancellation
        /// support is turned on, but no loop here checks for it.
        /// </summary>
        private void InitializeComponent()
        {
            this.BKW_FFOrder = new System.ComponentModel.BackgroundWorker();
            this.BKW_FFReceive = new System.ComponentModel.BackgroundWorker();
            this.BKW_FOrder = new System.ComponentModel.BackgroundWorker();
            this.BKW_FReceive = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // BKW_FFOrder
            // 
            this.BKW_FFOrder.WorkerReportsProgress = true;
            this.BKW_FFOrder.WorkerSupportsCancellation = true;
            this.BKW_FFOrder.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BKW_FFOrder_DoWork);
            this.BKW_FFOrder.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BKW_FFOrder_ProgressChanged);
            this.BKW_FFOrder.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BKW_FFOrder_RunWorkerCompleted);
            // 
            // BKW_FFReceive
            // 
            this.BKW_FFReceive.WorkerReportsProgress = true;
            this.BKW_FFReceive.WorkerSupportsCancellation = true;
            this.BKW_FFReceive.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BKW_FFReceive_DoWork);
            this.BKW_FFReceive.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BKW_FFReceive_ProgressChanged);
            this.BKW_FFReceive.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BKW_FFReceive_RunWorkerCompleted);
            // 
            // BKW_FOrder
            // 
            this.BKW_FOrder.WorkerReportsProgress = true;
            this.BKW_FOrder.WorkerSupportsCancellation = true;
            this.BKW_FOrder.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BKW_FOrder_DoWork);
            this.BKW_FOrder.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BKW_FOrder_ProgressChanged);
            this.BKW_FOrder.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BKW_FOrder_RunWorkerCompleted);
            // 
            // BKW_FReceive
            // 
            this.BKW_FReceive.WorkerReportsProgress = true;
            this.BKW_FReceive.WorkerSupportsCancellation = true;
            this.BKW_FReceive.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BKW_FReceive_DoWork);
            this.BKW_FReceive.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BKW_FReceive_ProgressChanged);
            this.BKW_FReceive.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BKW_FReceive_RunWorkerCompleted);
            // 
            // ucClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ucClient";
            this.Size = new System.Drawing.Size(25, 23);
            this.ResumeLayout(false);
        }

        #endregion
    }

    #region BKW_FOrder Worker
    partial class ucClient
    {

        /// <summary>
        /// Lifecycle of the domestic order socket: load ports, connect with 2 s retries, send the
        /// login, then loop reading framed messages and sending heartbeats. Any exception closes
        /// the socket and jumps back to B_Start, so the worker ends only after a rejected login or
        /// after Logout or a send failure clears isFOrderConnect.
        /// </summary>
        private void BKW_FOrder_DoWork(object sender, DoWorkEventArgs e)
        {
            // Naming the pool thread makes log entries from this worker identifiable.
            System.Threading.Thread.CurrentThread.Name = "BKW_FOrd";
            string body = "";
            string head = "";
            // 18 bytes: the 13-character prefix for tags 8 and 9 plus the 5-digit length field.
            // Every frame starts with exactly these bytes.
            int length = 18;
            DateTime dtALVTime = DateTime.Now;
            DateTime dtTimer = DateTime.Now;
            // Progress numbers are private to this worker and its handler: 0 connected, 1 dropped,
            // 2 logged in, 3 login rejected, 4 reconnecting, 5 and 10 dequeue an error text, 6 no
            // futures account, 8 no API rights, 9 start.
            BKW_FOrder.ReportProgress(9);//登入開始

            if (!_isFOpen)//該身分證是否無開期貨戶
            {
                BKW_FOrder.ReportProgress(6);// 未開期貨戶
            }

            #region Load Config
            String strConfig = "";
            // The configuration query returns comma lines. Any code other than "000" ends the
            // worker with progress 8 before a socket is opened, and RunWorkerCompleted then
            // reports 113.
            String strAccount = QAccountInfo("F", IDNO, out strConfig);
            if (strAccount != "000")
            {
                BKW_FOrder.ReportProgress(8);// 未授權API
                return;
            }

            // Each configuration line carries the order port in field 2, the receive port in field
            // 3 and the multi flag in field 6.
            String[] strCSEQS = strConfig.Split('\n');
            foreach (String strCSEQ in strCSEQS)
            {
                // Each line overwrites the ports and the flag, so the last line wins. A
                // non-numeric port or a line with fewer than seven fields throws out of DoWork,
                // and RunWorkerCompleted receives that error.
                intFOrder_Port = Int32.Parse(strCSEQ.Split(',')[2]);
                intFReceive_Port = Int32.Parse(strCSEQ.Split(',')[3]);
                _isFMulti = strCSEQ.Split(',')[6] == "Y";
            }
            #endregion

        // Reconnect entry point: each retry resets the transforms to the default key and clears
        // the login flag before connecting.
        B_Start:
            Init_EncryptorDecryptor(Init_CryptorType.FOrder);
            isFOrderLogin = false;
            // Sleeps 2 s before every attempt, including the first. Each failed attempt reports
            // both dropped and reconnecting, so handlers see 210 and 112 as a pair.
            while (!isFOrderConnect)//連線未完成前  先停個2秒
            {
                System.Threading.Thread.Sleep(2000);

                if (!FOrderConnect())//連線失敗
                {
                    BKW_FOrder.ReportProgress(1);//下單連線中斷
                    BKW_FOrder.ReportProgress(4);//下單重新連線
                }
                else//連線成功
                {
                    BKW_FOrder.ReportProgress(0);//下單連線成功
                    // Heartbeat timing restarts at connect time, so the first heartbeat goes out
                    // about 30 s after the connection.
                    dtALVTime = DateTime.Now;
                }
            }

            if (isFOrderConnect && !isFOrderLogin)//連線成功但未登入
            {
                #region Send Login

                // Tag 555 carries the verify mode as Y/N, tags 556-558 the account-login fields
                // and tag 58 the client file version.
                string strVerifyMode = (g_isVerifyMode) ? "Y" : "N";
                head = "8=Melratix|9={0}";
                body = "|35=A|52=" + System.DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") +
                       "|553=" + IDNO + "|554=" + PWD + "|555=" + strVerifyMode + "|556=" + _isAccountLogin + "|557=" + _bhno + "|558=" + this._account +
                       "|58=" + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();

                body = ComposeFIX(head, body);

                // The login is encrypted with the default-key transform set at B_Start. The
                // encrypted Base64 text is ASCII, so its Big5 byte count equals its character
                // count.
                byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(body, FOrder_Encryptor));

                try
                {
                    myNetworkStream_FOrder.Write(byWrite, 0, byWrite.Length);
                }
                catch (Exception exS)
                {
                    isFOrderConnect = false;
                    myTcpClient_FOrder.Close();
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("下單連線錯誤", exS);
                    BKW_FOrder.ReportProgress(1);// 下單連線中斷
                    // A failed login write is handled like a dropped socket: close it, report 1
                    // and retry from B_Start.
                    goto B_Start;
                }
                // Logged through MaskLoginPassword, so the password hash in tag 554 appears as
                // "****".
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國內期下單 Socket 送出: {0}", MaskLoginPassword(body)));


                #endregion
            }

            // Main loop: one pass reads at most one frame, then runs the heartbeat check and
            // pauses 1 ms.
            while (isFOrderConnect)//連線成功
            {
                try
                {
                    #region 
                    // Waits while only part of a header is buffered. With nothing buffered it
                    // falls through, so the heartbeat check still runs on an idle socket.
                    while (myTcpClient_FOrder.Available < length && 0 < myTcpClient_FOrder.Available)
                    {

                        timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                        System.Threading.Thread.Sleep(1);
                        timeEndPeriod(1);
                    }

                    // With fewer than 18 bytes available, no read happens this pass.
                    if (!(myTcpClient_FOrder.Available < length))
                    {
                        head = "";
                        byte[] byRead = new byte[length];

                        myNetworkStream_FOrder.Read(byRead, 0, length);
                        head = System.Text.Encoding.GetEncoding("Big5").GetString(byRead, 0, length);
                        // An 18-byte block without the header marker is dropped, and reading
                        // continues with the next bytes as if they began a frame.
                        if (head.Contains("Melratix"))
                        {
                            // Characters 13-17 are the body length: a header ending "|9=00044"
                            // means 44 body bytes follow. A non-numeric field throws and triggers
                            // a reconnect.
                            int bodylen = Int32.Parse(head.Substring(13, 5));//取得封包長度
                            while (myTcpClient_FOrder.Available < bodylen)
                            {
                                // While the body is incomplete, a readable socket with no data
                                // means the peer closed; the IOException goes to the catch, which
                                // reconnects.
                                if (myTcpClient_FOrder.Client.Poll(0, SelectMode.SelectRead) && myTcpClient_FOrder.Available == 0) throw new IOException("對方已關閉連線");//本文未收齊即斷線
                                timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                                System.Threading.Thread.Sleep(1);
                                timeEndPeriod(1);
                            }
                            if (!(myTcpClient_FOrder.Available < bodylen))
                            {
                                body = "";
                                byte[] byRead2 = new byte[bodylen];
                                myNetworkStream_FOrder.Read(byRead2, 0, bodylen);
                                body = System.Text.Encoding.GetEncoding("Big5").GetString(byRead2, 0, bodylen);
                                // After decryption the body is itself a whole plaintext message
                                // with its own header, which is why it is compared with the
                                // complete heartbeat string.
                                body = Decrypt(body, FOrder_Decryptor);
                                // Heartbeats are left out of the log; every other received message
                                // is logged with the tag 554 value and, on logins, the tag 20103
                                // value masked.
                                if (body != "8=Melratix|9=00005|35=0")
                                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國內期下單 Socket 收取: {0}", MaskLoginPassword(body)));
                                //MELRATIX API TO CLIENT PROTOCOL
                                #region A.3.1下單網路登入驗證結果
                                if (body.Contains("|35=A"))
                                {
                                    // Any 35=A text in the body is treated as a login reply; tags
                                    // 20101 and 20102 must be present or the lookup throws and the
                                    // socket reconnects.
                                    Dictionary<uint, string> dicTemp = ParseFIX(body);
                                    // Tag 20101 "0" means accepted; 20102 then holds the account
                                    // lines and 20103 the session key.
                                    if (dicTemp[20101] == "0")//登入成功
                                    {
                                        //加密金鑰更新
                                        FOrder_Encryptor = CreateEncryptor(dicTemp[20103]);
                                        FOrder_Decryptor = CreateDecryptor(dicTemp[20103]);

                                        string[] strRtnAry = dicTemp[20102].Split('\n');
                                        // The account map is rebuilt on every accepted login, so
                                        // it reflects only the latest reply. A repeated line makes
                                        // Add throw, and the catch then treats that as a socket
                                        // error and reconnects.
                                        _dicFAccountInfo = new Dictionary<string, string>();
                                        foreach (string strAcct in strRtnAry)
                                        {
                                            _dicFAccountInfo.Add(strAcct, strAcct);
                                        }

                                        // The flag is set before reporting 2: the handler for 2
                                        // starts the receive worker, and FCheckConnect needs both
                                        // login flags before orders are accepted.
                                        isFOrderLogin = true;
                                        BKW_FOrder.ReportProgress(2);// 下單登入驗證成功
                                    }
                                    else//登入失敗
                                    {
                                        // A rejected login closes the socket; clearing
                                        // isFOrderConnect also stops the read loop when no retry
                                        // follows.
                                        isFOrderConnect = false;
                                        isFOrderLogin = false;
                                        myTcpClient_FOrder.Close();
                                        string strRtnCode = dicTemp[20102];
                                        // The reason text is queued before the progress report, so
                                        // the handler for 5 or 10 finds it when it dequeues.
                                        myFOrderErrQueue.Enqueue(strRtnCode);

                                        // Only the server's unexpected-error text triggers an
                                        // automatic retry; any other rejection reports 998 and
                                        // 211, and the worker ends.
                                        if (strRtnCode == "非預期錯誤")
                                        {
                                            BKW_FOrder.ReportProgress(5);//999：非預期錯誤
                                            goto B_Start;
                                        }
                                        else
                                        {
                                            // Reports 10 and then 3, so handlers get the server's
                                            // reason as 998 before the generic 211.
                                            BKW_FOrder.ReportProgress(10);//998：登入回應
                                            BKW_FOrder.ReportProgress(3);// 下單登入驗證失敗
                                        }

                                    }
                                }
                                #endregion
                                #region 堆疊DataGram
                                else if (!body.Equals("8=Melratix|9=00005|35=0"))
                                {
                                    // Every other non-heartbeat message, such as order
                                    // acknowledgements, goes to DoFOrderReceive, which raises
                                    // OnFOrderReport.
                                    myFOrderRcvQueue.Enqueue(body);
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion

                    dtTimer = DateTime.Now;
                    // More than 30 s since the last heartbeat or connect sends another. The
                    // timestamp moves only when a heartbeat is sent, so heartbeats go out every 30
                    // s even on a busy socket.
                    if (DateTime.Compare(dtTimer.AddSeconds(dALVCKTime), dtALVTime) > 0)
                    {
                        #region Heather
                        head = "8=Melratix|9=00005|35=0";
                        // The heartbeat plaintext is already a complete header plus body, and it
                        // is encrypted like any other message.
                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(head, FOrder_Encryptor));
                        myNetworkStream_FOrder.Write(byWrite, 0, byWrite.Length);
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國內期下單 Socket 送出: {0}", head));
                        dtALVTime = DateTime.Now;
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Any read, parse or write failure ends here: the socket closes, 210 is
                    // reported and the worker reconnects from B_Start with the default key.
                    isFOrderConnect = false;
                    myTcpClient_FOrder.Close();//關閉Socket
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("下單連線錯誤", ex);
                    BKW_FOrder.ReportProgress(1);//下單連線中斷
                    goto B_Start;
                }
                // A 1 ms pause per pass keeps the polling loop from spinning a core; the timer
                // calls make the pause close to 1 ms.
                timeBeginPeriod(1);
                System.Threading.Thread.Sleep(1);
                timeEndPeriod(1);
            }
        }//end FOrder DoWork

        /// <summary>
        /// Opens a blocking TCP connection to the shared host and the order port. Only this socket
        /// sets NoDelay, so small order frames go out without Nagle buffering.
        /// </summary>
        private bool FOrderConnect()
        {
            try
            {
                myTcpClient_FOrder = new TcpClient(str_IP, intFOrder_Port);
                myTcpClient_FOrder.NoDelay = true;
                myNetworkStream_FOrder = myTcpClient_FOrder.GetStream();
                // The flag turns true before login; FCheckConnect still refuses orders until
                // isFOrderLogin is set.
                isFOrderConnect = true;
                return true;
            }
            catch (Exception exS)
            {
                isFOrderConnect = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("下單連線錯誤", exS);
                return false;
            }
        }

        /// <summary>
        /// Drains the domestic order queue one message per pass, encrypting with the current order
        /// transform. A write failure drops that message, marks the socket down and reports 1; the
        /// worker's read loop then stops on the cleared flag or fails on the closed socket.
        /// </summary>
        private void DoFOrderSend()
        {
            while (true)
            {
                //發送FOrder to Server                
                if (myFOrderSendQueue.Count > 0)
                {
                    try
                    {
                        // Dequeue happens before the write, so a message whose write throws is not
                        // put back.
                        string strSend = myFOrderSendQueue.Dequeue().ToString();

                        // The outer header is computed from the encrypted text, so
                        // ComposeEncryptMessage yields header plus Base64 ciphertext.
                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FOrder_Encryptor));
                        myNetworkStream_FOrder.Write(byWrite, 0, byWrite.Length);
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國內期下單 Socket 送出: {0}", strSend));
                    }
                    catch (Exception ex)
                    {
                        // Clearing both flags makes FCheckConnect report 210 at once, so new order
                        // calls stop queuing until a new connection logs in.
                        isFOrderConnect = false;
                        isFOrderLogin = false;
                        myTcpClient_FOrder.Close();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Error("下單連線錯誤", ex);
                        BKW_FOrder.ReportProgress(1);//下單連線中斷      
                    }
                }
                else
                {
                    timeBeginPeriod(1);
                    System.Threading.Thread.Sleep(1);
                    timeEndPeriod(1);
                }
            }
        }

        /// <summary>
        /// Raises OnFOrderReport with "000" for each queued order-socket message, on this
        /// background thread rather than the UI thread. With no handler attached, the message is
        /// dropped and only a note is logged.
        /// </summary>
        private void DoFOrderReceive()
        {
            while (true)
            {
                //檢查FOrderQueue中是否有資料
                if (myFOrderRcvQueue.Count > 0)
                {
                    string strSend = myFOrderRcvQueue.Dequeue().ToString();
                    if (strSend != "8=Melratix|9=00005|35=0")
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("000：內期 " + strSend);
                        // The handler runs synchronously here, so a slow handler delays every
                        // later order-socket message.
                        if (OnFOrderReport != null)
                        {
                            OnFOrderReport("000", strSend);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFOrderReport is null");
                        }
                    }
                }
                else
                {
                    timeBeginPeriod(1);
                    System.Threading.Thread.Sleep(1);
                    timeEndPeriod(1);
                }
            }
        }

        /// <summary>
        /// Translates the worker's private progress numbers into public codes. BackgroundWorker
        /// raises this through the synchronization context captured by RunWorkerAsync, so when
        /// login is called from the UI thread these events run there.
        /// </summary>
        private void BKW_FOrder_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 0:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("110：內期 下單連線成功");
                    if (OnFGeneralReport != null)
                    {
                        OnFGeneralReport("110", "下單連線成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                    }
                    break;
                case 1:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("210：內期 下單連線中斷");
                    if (OnFErrorReport != null)
                    {
                        OnFErrorReport("210", "下單連線中斷");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                    }
                    break;
                case 2:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("111：內期 下單登入驗證成功");
                    // The receive worker starts only after the order login is accepted. IsBusy
                    // keeps a later reconnect and re-login from starting it a second time.
                    if (!this.BKW_FReceive.IsBusy)
                    {
                        this.BKW_FReceive.RunWorkerAsync();
                    }
                    if (OnFGeneralReport != null)
                    {
                        OnFGeneralReport("111", "下單登入驗證成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                    }
                    break;
                case 3:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("211：內期 下單登入驗證失敗");
                    if (OnFErrorReport != null)
                    {
                        OnFErrorReport("211", "下單登入驗證失敗");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                    }
                    break;
                case 4:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("112：內期 下單重新連線");
                    if (OnFErrorReport != null)
                    {
                        OnFErrorReport("112", "下單重新連線");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                    }
                    break;
                case 5:
                    // Cases 5 and 10 pair with a text queued by the worker just before; if the
                    // queue is empty, nothing is raised.
                    if (myFOrderErrQueue.Count > 0)
                    {
                        string strErrMsg = myFOrderErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Error("999：內期 " + strErrMsg);
                        if (OnFErrorReport != null)
                        {
                            OnFErrorReport("999", strErrMsg);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                        }
                    }

                    break;
                case 6:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("104：內期 未開期貨戶");
                    if (OnFGeneralReport != null)
                    {
                        OnFGeneralReport("104", "未開期貨戶");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                    }
                    break;
                case 8:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("105：內期 未授權API");
                    if (OnFGeneralReport != null)
                    {
                        OnFGeneralReport("105", "未授權API");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                    }
                    break;
                // The start is only logged; callers already got the public 101 from the service
                // login helper.
                case 9:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("101：內期 連線開始");
                    break;
                case 10:
                    // Carries the server's rejection text as code 998; the generic 211 follows
                    // from progress 3.
                    if (myFOrderErrQueue.Count > 0)
                    {
                        string strErrMsg = myFOrderErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Error("998：內期 " + strErrMsg);
                        if (OnFErrorReport != null)
                        {
                            OnFErrorReport("998", strErrMsg);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                        }
                    }
                    break;
            }//switch

        }

        /// <summary>
        /// Runs when DoWork returns or throws. If a socket was ever opened, it sends a logout (type
        /// 5) with the current transform and closes the socket, then reports 113. A failure while
        /// doing so lands in the catch, which reports 113 through the error event instead.
        /// </summary>
        private void BKW_FOrder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (myTcpClient_FOrder != null)
                {
                    #region Logout
                    // Hard-coded plaintext logout message; it is encrypted like other messages but
                    // not built with ComposeFIX.
                    string head = "8=Melratix|9=0009|35=5|58=";
                    byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(head, FOrder_Encryptor));
                    // CanWrite skips the write when the stream can no longer send; the close and
                    // the 113 report still follow.
                    if (myNetworkStream_FOrder.CanWrite) myNetworkStream_FOrder.Write(byWrite, 0, byWrite.Length);

                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期下單登出");
                    myTcpClient_FOrder.Close();//關閉Socket
                    #endregion
                }

                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期下單 連線結束");//下單連線結束
                if (OnFGeneralReport != null)
                {
                    OnFGeneralReport("113", "下單連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                }
            }
            catch (Exception ex)
            {
                // Even on failure the connect flag is cleared, so FCheckConnect reports the order
                // socket as down.
                isFOrderConnect = false;

                if (OnFErrorReport != null)
                {
                    OnFErrorReport("113", "下單連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                }
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("Error", ex);
            }
        }
    }
    #endregion

    #region BKW_FReceive Worker
    partial class ucClient
    {

        #region BKW_FReceive_Work

        /// <summary>
        /// Domestic receive socket: the same connect, login and framing as the order worker. After
        /// login it subscribes to report keys, routes reports and bulletins by message type and
        /// writes queued recover requests.
        /// </summary>
        private void BKW_FReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.CurrentThread.Name = "BKW_FRcv";
            string strRecv = "";
            string strSend = "";
            int length = 18;

            DateTime dtALVTime = DateTime.Now;
            DateTime dtTimer = DateTime.Now;

        // The ports were loaded by the order worker, which always starts this one, so B_Start goes
        // straight to resetting the transforms.
        B_Start:
            Init_EncryptorDecryptor(Init_CryptorType.FRecev);
            isFReceiveLogin = false;
            while (!isFReceiveConnect)//連線未完成前  先停個2秒
            {
                System.Threading.Thread.Sleep(2000);

                if (!FReceiveConnect())//連線失敗
                {
                    BKW_FReceive.ReportProgress(1);//回報連線中斷
                    BKW_FReceive.ReportProgress(6);//回報重新連線
                }
                else//連線成功
                {
                    BKW_FReceive.ReportProgress(0);//回報連線成功
                    dtALVTime = DateTime.Now;
                }
            }
            // The login carries the same fields as the order socket login, encrypted with this
            // socket's default-key transform.
            if (isFReceiveConnect && !isFReceiveLogin)//連線成功但未登入
            {
                #region Send Login
                string strVerifyMode = (g_isVerifyMode) ? "Y" : "N";
                strRecv = "8=Melratix|9={0}";
                strSend = "|35=A|52=" + System.DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") +
                          "|553=" + IDNO + "|554=" + PWD + "|555=" + strVerifyMode + "|556=" + _isAccountLogin + "|557=" + _bhno + "|558=" + this._account +
                          "|58=" + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();

                strSend = ComposeFIX(strRecv, strSend);

                byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FRecev_Encryptor));

                try
                {
                    myNetworkStream_FReceive.Write(byWrite, 0, byWrite.Length);
                }
                catch (Exception exS)
                {
                    isFReceiveConnect = false;
                    myTcpClient_FReceive.Close();
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("回報連線錯誤", exS);
                    BKW_FReceive.ReportProgress(1);// 回報連線中斷
                    goto B_Start;
                }
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期回報 Socket 送出: " + MaskLoginPassword(strSend));


                #endregion
            }

            // Each pass reads at most one frame, drains the recover queue, checks the heartbeat
            // timer and pauses 1 ms.
            while (isFReceiveConnect)//連線成功
            {
                try
                {
                    #region
                    while (myTcpClient_FReceive.Available < length && 0 < myTcpClient_FReceive.Available)
                    {

                        timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                        System.Threading.Thread.Sleep(1);
                        timeEndPeriod(1);
                    }
                    if (!(myTcpClient_FReceive.Available < length))
                    {
                        strRecv = "";
                        byte[] byRead = new byte[length];

                        myNetworkStream_FReceive.Read(byRead, 0, length);
                        strRecv = System.Text.Encoding.GetEncoding("Big5").GetString(byRead, 0, length);
                        if (strRecv.Contains("Melratix"))
                        {
                            // Same 18-byte header rule as the order socket: characters 13-17 give
                            // the encrypted body length.
                            int bodylen = Int32.Parse(strRecv.Substring(13, 5));
                            while (myTcpClient_FReceive.Available < bodylen)
                            {
                                if (myTcpClient_FReceive.Client.Poll(0, SelectMode.SelectRead) && myTcpClient_FReceive.Available == 0) throw new IOException("對方已關閉連線");//本文未收齊即斷線
                                timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                                System.Threading.Thread.Sleep(1);
                                timeEndPeriod(1);
                            }
                            if (!(myTcpClient_FReceive.Available < bodylen))
                            {
                                strSend = "";
                                byte[] byRead2 = new byte[bodylen];
                                myNetworkStream_FReceive.Read(byRead2, 0, bodylen);
                                strSend = System.Text.Encoding.GetEncoding("Big5").GetString(byRead2, 0, bodylen);
                                // A decryption failure yields an empty string, which parses to no
                                // tag 35 and leads to a reconnect at the switch.
                                strSend = Decrypt(strSend, FRecev_Decryptor);

                                if (strSend != "8=Melratix|9=00005|35=0")
                                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國內期回報 Socket 收取: {0}", MaskLoginPassword(strSend)));
                                //MELRATIX API TO CLIENT PROTOCOL
                                #region  A.3.1回報網路登入驗證結果
                                Dictionary<uint, string> dicTemp = ParseFIX(strSend);

                                #region 電文F3030XEEN5 清除增強檢查欄位
                                // Tag 150 "8" or "P8" on any incoming message empties the domestic
                                // signature cache, so the next enhanced order signs anew.
                                if (dicTemp.ContainsKey(150))
                                {
                                    if (dicTemp[150] == "8" || dicTemp[150] == "P8")
                                    {
                                        F_EnhancePlainText = "";
                                        F_EnhanceSignature = "";
                                        F_EnhanceCertNO = "";
                                    }
                                }
                                #endregion

                                // A message without tag 35 throws KeyNotFoundException here, and
                                // the socket reconnects.
                                switch (dicTemp[35])
                                {
                                    case "0":	//Heartbeat
                                        break;
                                    case "A":	//Login
                                        // Accepted login: set the flag and report 2 first, then
                                        // switch keys and subscribe.
                                        if (dicTemp[20101] == "0")//登入成功
                                        {
                                            isFReceiveLogin = true;
                                            BKW_FReceive.ReportProgress(2);//回報登入驗證成功

                                            string[] strRptAry = dicTemp[20102].Split('\n');
                                            // The key switch happens before the subscribe message,
                                            // so the subscription is the first message this socket
                                            // sends with the session key.
                                            FRecev_Encryptor = CreateEncryptor(dicTemp[20103]);
                                            FRecev_Decryptor = CreateDecryptor(dicTemp[20103]);

                                            string strInsKey = "";
                                            foreach (string strRptTxt in strRptAry)
                                            {
                                                // Subscription keys are branch plus account, fields
                                                // 3 and 4 of each account line: lines with
                                                // "B1","111" and "B1","222" give "B1111,B1222". A
                                                // line with fewer than five fields throws and the
                                                // socket reconnects.
                                                strInsKey += strRptTxt.Split(',')[3] + strRptTxt.Split(',')[4] + ",";
                                            }
                                            strInsKey = strInsKey.TrimEnd(',');
                                            //送註冊封包
                                            strRecv = "8=Melratix|9={0}";
                                            strSend = "|35=r|52=" + DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") +
                                                      "|20100=" + strInsKey;// 帳號 + 商品碼表
                                            strSend = ComposeFIX(strRecv, strSend);	//加入Header
                                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期回報 Socket 送出: " + strSend);
                                            byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FRecev_Encryptor));

                                            myNetworkStream_FReceive.Write(byWrite, 0, byWrite.Length);
                                        }
                                        else
                                        {
                                            // A rejected login closes the socket; clearing the
                                            // connect flag ends the read loop unless the retry
                                            // branch jumps back.
                                            isFReceiveConnect = false;
                                            isFReceiveLogin = false;
                                            myTcpClient_FReceive.Close();
                                            string strRtnCode = dicTemp[20102];
                                            myFReceiveErrQueue.Enqueue(strRtnCode);//回報連線失敗

                                            // Retries after 1 s only on the unexpected-error text;
                                            // other rejections report 998 and then 215, and the
                                            // worker ends.
                                            if (strRtnCode == "非預期錯誤")
                                            {
                                                BKW_FReceive.ReportProgress(7);//999：非預期錯誤
                                                System.Threading.Thread.Sleep(1000);
                                                goto B_Start;
                                            }
                                            else
                                            {
                                                //登入資料錯誤
                                                BKW_FReceive.ReportProgress(9);//998：登入回應
                                                BKW_FReceive.ReportProgress(3);//回報登入驗證失敗
                                            }
                                        }
                                        break;
                                    // The subscription acknowledgement is what produces the public
                                    // 116 and 102 codes, so 102 means both sockets are logged in
                                    // and subscribed.
                                    case "r":	//Subscribe
                                        BKW_FReceive.ReportProgress(4);//回報註冊完成
                                        break;
                                    // Execution reports and cancel rejects go to DoFReceive; any
                                    // message type other than these, heartbeats, logins,
                                    // subscriptions and bulletins is ignored.
                                    case "8":	//Execution Report
                                    case "9":	//Cancel Reject
                                        myFReceiveRcvQueue.Enqueue(strSend);
                                        break;
                                    case "C":	//Bulletin
                                        // The bulletin is queued first, and progress 8 then makes
                                        // the handler dequeue one bulletin and raise
                                        // OnFBulletinReport.
                                        myFBulletinRcvQueue.Enqueue(strSend);
                                        BKW_FReceive.ReportProgress(8);//000：公告
                                        break;
                                    default:
                                        break;
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion
                    // Recover requests from FOrderRecover leave here, after the read and before
                    // the heartbeat check, with the current receive transform.
                    while (myFReceiveSendQueue.Count > 0)
                    {
                        strSend = myFReceiveSendQueue.Dequeue().ToString();

                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FRecev_Encryptor));
                        myNetworkStream_FReceive.Write(byWrite, 0, byWrite.Length);
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期回報 Socket 送出: " + strSend);

                    }

                    dtTimer = DateTime.Now;
                    // Same 30-second rule as the order socket; the timestamp moves only when a
                    // heartbeat is sent.
                    if (DateTime.Compare(dtTimer.AddSeconds(dALVCKTime), dtALVTime) > 0)
                    {
                        #region Heather 20191111 修正開盤無訊息斷線問題
                        strSend = "8=Melratix|9=00005|35=0";
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期回報 Socket 送出: " + strSend);
                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FRecev_Encryptor));
                        myNetworkStream_FReceive.Write(byWrite, 0, byWrite.Length);
                        dtALVTime = DateTime.Now;
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Any failure closes the socket, reports 214 and restarts at B_Start, where
                    // the login flag is cleared and the default keys return.
                    isFReceiveConnect = false;
                    myTcpClient_FReceive.Close();
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("回報連線錯誤", ex);
                    BKW_FReceive.ReportProgress(1);//回報連線中斷
                    goto B_Start;
                }

                timeBeginPeriod(1);
                System.Threading.Thread.Sleep(1);
                timeEndPeriod(1);

            }

        }
        #endregion

        #region FReceive_Function
        /// <summary>
        /// Opens the receive connection on the shared host and the receive port loaded by the order
        /// worker; failures are logged at debug level and return false.
        /// </summary>
        private bool FReceiveConnect()
        {
            try
            {
                myTcpClient_FReceive = new TcpClient(str_IP, intFReceive_Port);
                myNetworkStream_FReceive = myTcpClient_FReceive.GetStream();

                isFReceiveConnect = true;

                return true;
            }
            catch (Exception exS)
            {
                isFReceiveConnect = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("回報連線錯誤", exS);
                return false;
            }
        }
        #endregion

        #region DoFReceive
        /// <summary>
        /// FReceive從Server接收回報的處理
        /// </summary>
        private void DoFReceive()
        {

            // Both this thread and DoFOrderReceive raise OnFOrderReport, so one handler sees
            // order-socket replies and receive-socket execution reports on two different threads.
            while (true)
            {
                //檢查FReceiveQueue中是否有資料
                if (myFReceiveRcvQueue.Count > 0)
                {
                    // Only execution reports and cancel rejects reach this queue, each as the full
                    // decrypted plaintext.
                    string strRcv = myFReceiveRcvQueue.Dequeue().ToString();
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("000：內期 " + strRcv);
                    if (OnFOrderReport != null)
                    {
                        OnFOrderReport("000", strRcv);
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFOrderReport is null");
                    }

                }
                else
                {
                    // Unlike the other loops, this pause is not wrapped in timeBeginPeriod, so its
                    // length depends on the timer resolution in effect at the time.
                    System.Threading.Thread.Sleep(1);
                }

            }
        }

        #endregion

        #region BKW_FReceive_ProgressChanged

        /// <summary>
        /// Maps the receive worker's progress numbers: 0 connected, 1 dropped, 2 logged in, 3
        /// rejected, 4 subscribed, 6 reconnecting, 7 and 9 dequeue an error text, 8 dequeue a
        /// bulletin.
        /// </summary>
        private void BKW_FReceive_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 0:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("114：內期 回報連線成功");
                    if (OnFGeneralReport != null)
                    {
                        OnFGeneralReport("114", "回報連線成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                    }
                    break;
                case 1:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("214：內期 回報連線中斷");
                    if (OnFErrorReport != null)
                    {
                        OnFErrorReport("214", "回報連線中斷");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                    }
                    break;
                case 2:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("115：內期 回報登入驗證成功");
                    if (OnFGeneralReport != null)
                    {
                        OnFGeneralReport("115", "回報登入驗證成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                    }
                    break;
                case 3:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("215：內期 回報登入驗證失敗");
                    if (OnFErrorReport != null)
                    {
                        OnFErrorReport("215", "回報登入驗證失敗");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                    }
                    break;
                // One progress report raises two events, 116 and then 102; 102 here is the overall
                // domestic login success.
                case 4:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("116：內期 回報註冊完成");
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("102：內期 登入成功");
                    if (OnFGeneralReport != null)
                    {
                        OnFGeneralReport("116", "回報註冊完成");
                        OnFGeneralReport("102", "登入成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                    }
                    break;
                case 6:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("117：內期 回報重新連線");
                    if (OnFErrorReport != null)
                    {
                        OnFErrorReport("117", "回報重新連線");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                    }
                    break;
                // Cases 7 and 9 drain the same error queue; the receive worker queues the text
                // before reporting either one.
                case 7:
                    if (myFReceiveErrQueue.Count > 0)
                    {
                        string strErrMsg = myFReceiveErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("999：內期 " + strErrMsg);
                        if (OnFErrorReport != null)
                        {
                            OnFErrorReport("999", strErrMsg);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                        }
                    }
                    break;
                // Dequeues one bulletin per report 8, matching the one enqueue the worker makes
                // before reporting.
                case 8:
                    if (myFBulletinRcvQueue.Count > 0)
                    {
                        string strBulletin = myFBulletinRcvQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("000：內期 " + strBulletin);

                        if (OnFBulletinReport != null)
                        {
                            OnFBulletinReport("000", strBulletin);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFBulletinReport is null");
                        }
                    }
                    break;
                case 9:
                    if (myFReceiveErrQueue.Count > 0)
                    {
                        string strRsp = myFReceiveErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("998：內期 " + strRsp);
                        if (OnFErrorReport != null)
                        {
                            OnFErrorReport("998", strRsp);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                        }
                    }
                    break;
            }
        }
        #endregion

        #region BKW_FReceive_RunWorkerCompleted

        /// <summary>
        /// Sends the receive-side logout and closes the socket if one was opened, then reports 118.
        /// Errors are reported through the error event with the same code.
        /// </summary>
        private void BKW_FReceive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (myTcpClient_FReceive != null)
                {
                    #region Logout
                    // Hard-coded plaintext logout, encrypted with the current receive transform.
                    string head = "8=Melratix|9=0009|35=5|58=";
                    byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(head, FRecev_Encryptor));
                    if (myNetworkStream_FReceive.CanWrite) myNetworkStream_FReceive.Write(byWrite, 0, byWrite.Length);
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期回報登出");
                    myTcpClient_FReceive.Close();//關閉Socket
                    #endregion
                }
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國內期回報 連線結束");//回報連線結束
                if (OnFGeneralReport != null)
                {
                    OnFGeneralReport("118", "回報連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
                }
            }
            catch (Exception ex)
            {
                // On failure the connect flag is cleared so FCheckConnect reports the receive
                // socket as down.
                isFReceiveConnect = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("Error", ex);
                if (OnFErrorReport != null)
                {
                    OnFErrorReport("118", "回報連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFErrorReport is null");
                }
            }
        }
        #endregion

    }
    #endregion

    #region BKW_FFOrder Worker
    partial class ucClient
    {
        /// <summary>
        /// 國外期回補
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strSeqStart"></param>
        /// <param name="strSeqEnd"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFOrderRecover(string strBhno, string strCseq, string strSeqStart, string strSeqEnd, out string strMsg)
        {
            // Foreign replay request: message type 2 with tag 20048 left empty, queued for the
            // foreign receive socket and written by BKW_FFReceive_DoWork while it is connected.
            string strRtnCode = "";

            try
            {
                strRtnCode = FFCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    if (this.CheckFFAccount(strBhno, strCseq))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國外期回補功能 呼叫");
                        string strHead = "8=Melratix|9={0}";
                        string strBody ="";
                        //20048的值為空白
                        strBody = "|35=2|50=" + strBhno + "|1=" + strCseq + "|20048=" + "|7=" + strSeqStart + "|16=" + strSeqEnd;
                        // The foreign receive worker drains this queue each pass, after reading
                        // and before the heartbeat check.
                        myFFReceiveSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "124";
                        strMsg = "回補送出成功";
                    }
                    else
                    {
                        strRtnCode = "224";
                        strMsg = "回補送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "224";
                strMsg = "回補送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("回補送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期母子帳回補
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strSubCseq"></param>
        /// <param name="strSeqStart"></param>
        /// <param name="strSeqEnd"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSOrderRecover(string strBhno, string strCseq, string strSubCseq, string strSeqStart, string strSeqEnd, out string strMsg)
        {
            // Sub-account variant of FFOrderRecover: the sub-account goes in tag 20048. The
            // authorization check uses only branch and account, so the sub-account value is sent
            // unchecked.
            string strRtnCode = "";

            try
            {
                strRtnCode = FFCheckConnect(out strMsg);
                if (strRtnCode == "102")
                {
                    if (this.CheckFFAccount(strBhno, strCseq))
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("國外期母子帳回補功能 呼叫");
                        string strHead = "8=Melratix|9={0}";
                        string strBody = "";
                        strBody = "|35=2|50=" + strBhno + "|1=" + strCseq + "|20048=" + strSubCseq + "|7=" + strSeqStart + "|16=" + strSeqEnd;
                        // Shares the foreign receive send queue with FFOrderRecover, so both kinds
                        // of request leave in the order they were queued.
                        myFFReceiveSendQueue.Enqueue(ComposeFIX(strHead, strBody));

                        strRtnCode = "124";
                        strMsg = "回補送出成功";
                    }
                    else
                    {
                        strRtnCode = "224";
                        strMsg = "回補送出失敗，下單帳號未授權";
                    }
                }
            }
            catch (Exception ex)
            {
                strRtnCode = "224";
                strMsg = "回補送出失敗";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("回補送出失敗", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// Foreign order socket. Unlike the domestic worker it checks the open flags first and ends
        /// with 6 or 8 without touching the network. The configuration comes from account type
        /// "FF", or "FFS" for sub-account logins; the rest mirrors the domestic loop, with tags
        /// 20104 and 20048 added to the login.
        /// </summary>
        private void BKW_FFOrder_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.CurrentThread.Name = "BKW_FFOrd";
            string body = "";
            string head = "";
            int length = 18;
            DateTime dtALVTime = DateTime.Now;
            DateTime dtTimer = DateTime.Now;
            // Same private progress numbers as the domestic order worker; its handler maps them to
            // the foreign events.
            BKW_FFOrder.ReportProgress(9);//登入開始

            // Either a regular foreign account or a sub-account login lets the worker proceed;
            // with neither, it reports 6 and ends.
            if (_isFFOpen || _isFFSOpen)//該身分證是否無開期貨戶
            {
                #region Load Config
                String strConfig = "";
                String strAccount = "";
                // _isFFOpen takes precedence, so a sub-account login uses "FFS" only when the
                // regular foreign flag is off.
                if (_isFFOpen)
                {
                    strAccount = QAccountInfo("FF", IDNO, out strConfig);
                }
                else if (_isFFSOpen)
                {
                    strAccount = QAccountInfo("FFS", IDNO, out strConfig);
                }

                // A non-"000" configuration code skips the whole socket section and reports 8.
                if (strAccount == "000")
                {
                    String[] strCSEQS = strConfig.Split('\n');
                    foreach (String strCSEQ in strCSEQS)
                    {
                        intFFOrder_Port = Int32.Parse(strCSEQ.Split(',')[2]);
                        intFFReceive_Port = Int32.Parse(strCSEQ.Split(',')[3]);
                        // Field 6 is read only when present, so shorter foreign lines keep the
                        // multi flag from an earlier line or login.
                        if (strCSEQ.Split(',').Length > 6)
                        {
                            _isFFMulti = strCSEQ.Split(',')[6] == "Y";
                        }
                    }
                #endregion

                // Reconnect entry point: transforms go back to the default key and the login flag
                // is cleared before each connection attempt.
                B_Start:
                    Init_EncryptorDecryptor(Init_CryptorType.FFOrder);
                    isFFOrderLogin = false;
                    while (!isFFOrderConnect)//連線未完成前  先停個2秒
                    {
                        System.Threading.Thread.Sleep(2000);

                        if (!FFOrderConnect())//連線失敗
                        {
                            BKW_FFOrder.ReportProgress(1);//下單連線中斷
                            BKW_FFOrder.ReportProgress(4);//下單重新連線
                        }
                        else//連線成功
                        {
                            BKW_FFOrder.ReportProgress(0);//下單連線成功
                            dtALVTime = DateTime.Now;
                        }
                    }

                    if (isFFOrderConnect && !isFFOrderLogin)//連線成功但未登入
                    {
                        #region Send Login
                        string strVerifyMode = (g_isVerifyMode) ? "Y" : "N";
                        head = "8=Melratix|9={0}";
                        // Besides the domestic login fields, the foreign login carries the
                        // sub-login mode in 20104 and the sub-account in 20048.
                        body = "|35=A|52=" + System.DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") +
                               "|553=" + IDNO + "|554=" + PWD + "|555=" + strVerifyMode +
                               "|556=" + _isAccountLogin + "|557=" + _bhno + "|558=" + this._account + "|20104=" + strisSubLogin +
                               "|20048=" + this.SubCSEQ +
                               "|58=" + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();

                        body = ComposeFIX(head, body);

                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(body, FFOrder_Encryptor));

                        try
                        {
                            myNetworkStream_FFOrder.Write(byWrite, 0, byWrite.Length);
                        }
                        catch (Exception exS)
                        {
                            // A failed login write clears both flags, closes the socket, reports 1
                            // and retries from B_Start.
                            isFFOrderConnect = false;
                            isFFOrderLogin = false;
                            myTcpClient_FFOrder.Close();
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Error("下單連線錯誤", exS);
                            BKW_FFOrder.ReportProgress(1);// 下單連線中斷
                            goto B_Start;
                        }
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國外期下單 Socket 送出: {0}", MaskLoginPassword(body)));

                        #endregion
                    }
                    // Same framing loop as the domestic order worker: at most one frame per pass,
                    // then the heartbeat check and a 1 ms pause.
                    while (isFFOrderConnect)//連線成功
                    {
                        try
                        {
                            #region
                            while (myTcpClient_FFOrder.Available < length && 0 < myTcpClient_FFOrder.Available)
                            {
                                timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                                System.Threading.Thread.Sleep(1);
                                timeEndPeriod(1);
                            }

                            if (myTcpClient_FFOrder.Available >= length)
                            {
                                head = "";
                                byte[] byRead = new byte[length];

                                myNetworkStream_FFOrder.Read(byRead, 0, length);
                                head = System.Text.Encoding.GetEncoding("Big5").GetString(byRead, 0, length);
                                if (head.Contains("Melratix"))
                                {
                                    // Characters 13-17 of the 18-byte header give the encrypted
                                    // body length.
                                    int bodylen = Int32.Parse(head.Substring(13, 5));//取得封包長度
                                    while (myTcpClient_FFOrder.Available < bodylen)
                                    {
                                        // A readable socket with no buffered data while waiting
                                        // for the body means the peer closed; the IOException
                                        // triggers a reconnect.
                                        if (myTcpClient_FFOrder.Client.Poll(0, SelectMode.SelectRead) && myTcpClient_FFOrder.Available == 0) throw new IOException("對方已關閉連線");//本文未收齊即斷線
                                        timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                                        System.Threading.Thread.Sleep(1);
                                        timeEndPeriod(1);
                                    }
                                    if (myTcpClient_FFOrder.Available >= bodylen)
                                    {
                                        body = "";
                                        byte[] byRead2 = new byte[bodylen];
                                        myNetworkStream_FFOrder.Read(byRead2, 0, bodylen);
                                        body = System.Text.Encoding.GetEncoding("Big5").GetString(byRead2, 0, bodylen);
                                        // Decryption uses the foreign order transform, which is
                                        // still the default key until the login reply switches it.
                                        body = Decrypt(body, FFOrder_Decryptor);
                                        if (body != "8=Melratix|9=00005|35=0")
                                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國外期下單 Socket 收取: {0}", MaskLoginPassword(body)));
                                        //MELRATIX API TO CLIENT PROTOCOL
                                        #region A.3.1下單網路登入驗證結果
                                        if (body.Contains("|35=A"))
                                        {
                                            Dictionary<uint, string> dicTemp = ParseFIX(body);
                                            // Tag 20101 "0" accepts the login; 20102 holds the
                                            // foreign account lines and 20103 the session key.
                                            if (dicTemp[20101] == "0")//登入成功
                                            {
                                                //加密金鑰更新
                                                FFOrder_Encryptor = CreateEncryptor(dicTemp[20103]);
                                                // After this, DoFFOrderSend encrypts queued foreign
                                                // orders with the session key.
                                                FFOrder_Decryptor = CreateDecryptor(dicTemp[20103]);

                                                string[] strRtnAry = dicTemp[20102].Split('\n');
                                                // Rebuilt on each accepted login; a repeated account
                                                // line makes Add throw, which reconnects the socket.
                                                _dicFFAccountInfo = new Dictionary<string, string>();
                                                foreach (string strAcct in strRtnAry)
                                                {
                                                    _dicFFAccountInfo.Add(strAcct, strAcct);
                                                }

                                                // Setting the flag before reporting 2 lets
                                                // FFCheckConnect pass once the receive side has
                                                // logged in too.
                                                isFFOrderLogin = true;
                                                BKW_FFOrder.ReportProgress(2);// 下單登入驗證成功
                                            }
                                            else//登入失敗
                                            {
                                                isFFOrderConnect = false;
                                                isFFOrderLogin = false;
                                                myTcpClient_FFOrder.Close();
                                                string strRtnCode = dicTemp[20102];
                                                myFFOrderErrQueue.Enqueue(strRtnCode);

                                                // The unexpected-error text retries after a 1 s
                                                // pause; any other rejection reports 998 and 211,
                                                // and the worker ends.
                                                if (strRtnCode == "非預期錯誤")
                                                {
                                                    BKW_FFOrder.ReportProgress(5);//999：非預期錯誤
                                                    System.Threading.Thread.Sleep(1000);
                                                    goto B_Start;
                                                }
                                                else
                                                {
                                                    BKW_FFOrder.ReportProgress(10);//998：登入回應
                                                    BKW_FFOrder.ReportProgress(3);// 下單登入驗證失敗
                                                }
                                            }
                                        }
                                        #endregion
                                        #region 堆疊DataGram
                                        else if (body != "8=Melratix|9=00005|35=0")
                                        {
                                            // Non-login, non-heartbeat messages go to
                                            // DoFFOrderRecv, which raises OnFFOrderReport.
                                            myFFOrderRcvQueue.Enqueue(body);
                                        }
                                        #endregion
                                    }
                                }
                            }
                            #endregion

                            dtTimer = DateTime.Now;
                            // A heartbeat goes out when more than 30 s have passed since the last
                            // one or since connecting.
                            if (DateTime.Compare(dtTimer.AddSeconds(dALVCKTime), dtALVTime) > 0)
                            {
                                #region Heather
                                head = "8=Melratix|9=00005|35=0";
                                byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(head, FFOrder_Encryptor));
                                myNetworkStream_FFOrder.Write(byWrite, 0, byWrite.Length);
                                Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國外期下單 Socket 送出: {0}", head));
                                dtALVTime = DateTime.Now;
                                #endregion
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any failure closes the socket, reports 210 and restarts at B_Start.
                            isFFOrderConnect = false;
                            myTcpClient_FFOrder.Close();//關閉Socket
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Error("下單連線錯誤", ex);
                            BKW_FFOrder.ReportProgress(1);//下單連線中斷
                            goto B_Start;
                        }
                        timeBeginPeriod(1);
                        System.Threading.Thread.Sleep(1);
                        timeEndPeriod(1);
                    }
                }
                else
                {
                    // Configuration query failed: the foreign handler raises 105 and the worker
                    // ends without connecting.
                    BKW_FFOrder.ReportProgress(8);// 未授權API
                }
            }
            else
            {
                BKW_FFOrder.ReportProgress(6);// 未開期貨戶
            }
        }//end FFOrder DoWork

        /// <summary>
        /// Opens the foreign order connection on the shared host and the foreign order port; unlike
        /// the domestic order socket, NoDelay is left at its default.
        /// </summary>
        private bool FFOrderConnect()
        {
            try
            {
                myTcpClient_FFOrder = new TcpClient(str_IP, intFFOrder_Port);
                myNetworkStream_FFOrder = myTcpClient_FFOrder.GetStream();
                isFFOrderConnect = true;
                return true;
            }
            catch (Exception exS)
            {
                isFFOrderConnect = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("下單連線錯誤", exS);
                return false;
            }
        }

        /// <summary>
        /// Drains the foreign order queue. Here the whole pass sits inside the try, and the write
        /// is skipped when the stream reports it cannot write; a thrown write marks the socket down
        /// and reports 1.
        /// </summary>
        private void DoFFOrderSend()
        {
            while (true)
            {
                //發送FFOrder to Server                
                try
                {
                    if (myFFOrderSendQueue.Count > 0)
                    {
                        string strSend = myFFOrderSendQueue.Dequeue().ToString();

                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FFOrder_Encryptor));
                        // The message is already dequeued at this point, so one that is not
                        // written here is not queued again.
                        if (myNetworkStream_FFOrder.CanWrite) myNetworkStream_FFOrder.Write(byWrite, 0, byWrite.Length);

                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國外期下單 Socket 送出: {0}", strSend));
                    }
                    else
                    {
                        timeBeginPeriod(1);
                        System.Threading.Thread.Sleep(1);
                        timeEndPeriod(1);
                    }
                }
                catch (Exception ex)
                {
                    // Clearing both flags makes FFCheckConnect refuse new foreign orders until the
                    // worker reconnects and logs in again.
                    isFFOrderConnect = false;
                    isFFOrderLogin = false;
                    myTcpClient_FFOrder.Close();
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("下單連線錯誤", ex);
                    BKW_FFOrder.ReportProgress(1);//下單連線中斷                            
                }
            }
        }

        /// <summary>
        /// Raises OnFFOrderReport with "000" for each queued foreign order-socket message, on this
        /// background thread.
        /// </summary>
        private void DoFFOrderRecv()
        {
            while (true)
            {
                //檢查FFOrderQueue中是否有資料
                if (myFFOrderRcvQueue.Count > 0)
                {
                    string strSend = myFFOrderRcvQueue.Dequeue().ToString();
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("000：外期 " + strSend);
                    if (OnFFOrderReport != null)
                    {
                        OnFFOrderReport("000", strSend);
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFOrderReport is null");
                    }
                }
                else
                {
                    timeBeginPeriod(1);
                    System.Threading.Thread.Sleep(1);
                    timeEndPeriod(1);
                }
            }
        }

        private void BKW_FFOrder_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 0:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("110：外期 下單連線成功");
                    if (OnFFGeneralReport != null)
                    {
                        OnFFGeneralReport("110", "下單連線成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                    }
                    break;
                case 1:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("210：外期 下單連線中斷");
                    if (OnFFErrorReport != null)
                    {
                        OnFFErrorReport("210", "下單連線中斷");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                    }
                    break;
                case 2:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("111：外期 下單登入驗證成功");
                    // The foreign receive worker starts only after the foreign order login is
                    // accepted; IsBusy stops a re-login from starting it twice.
                    if (!this.BKW_FFReceive.IsBusy)
                    {
                        this.BKW_FFReceive.RunWorkerAsync();
                    }

                    if (OnFFGeneralReport != null)
                    {
                        OnFFGeneralReport("111", "下單登入驗證成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                    }
                    break;
                case 3:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("211：外期 下單登入驗證失敗");
                    if (OnFFErrorReport != null)
                    {
                        OnFFErrorReport("211", "下單登入驗證失敗");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                    }
                    break;
                case 4:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("112：外期 下單重新連線");
                    if (OnFFErrorReport != null)
                    {
                        OnFFErrorReport("112", "下單重新連線");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                    }
                    break;
                // 5 and 10 dequeue the text the worker queued before reporting; an empty queue
                // raises nothing.
                case 5:
                    if (myFFOrderErrQueue.Count > 0)
                    {
                        string strErrMsg = myFFOrderErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Error("999：外期 " + strErrMsg);
                        if (OnFFErrorReport != null)
                        {
                            OnFFErrorReport("999", strErrMsg);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                        }
                    }
                    break;
                case 6:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("104：外期 未開期貨戶");
                    if (OnFFGeneralReport != null)
                    {
                        OnFFGeneralReport("104", "未開期貨戶");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                    }
                    break;
                case 8:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("105：外期 未授權API");
                    if (OnFFGeneralReport != null)
                    {
                        OnFFGeneralReport("105", "未授權API");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                    }
                    break;
                case 9:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("101：外期 連線開始");
                    break;
                case 10:
                    if (myFFOrderErrQueue.Count > 0)
                    {
                        string strErrMsg = myFFOrderErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Error("998：外期 " + strErrMsg);
                        if (OnFFErrorReport != null)
                        {
                            OnFFErrorReport("998", strErrMsg);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                        }
                    }
                    break;
            }//switch

        }

        /// <summary>
        /// Sends a foreign logout built with ComposeFIX, closes the socket if one was opened,
        /// clears the order login flag and reports 113.
        /// </summary>
        private void BKW_FFOrder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (myTcpClient_FFOrder != null)
                {
                    #region Logout
                    string head = "8=Melratix|9={0}";
                    string body = "|35=5|58=";
                    // Unlike the domestic logout, the length here comes from ComposeFIX, so the
                    // header always matches the body.
                    body = ComposeFIX(head, body);

                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期登出 Socket 送出: " + body);

                    byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(body, FFOrder_Encryptor));

                    // CanWrite avoids writing to a stream that can no longer send; the close and
                    // the 113 report still follow.
                    if (myNetworkStream_FFOrder.CanWrite) myNetworkStream_FFOrder.Write(byWrite, 0, byWrite.Length);

                    myTcpClient_FFOrder.Close();//關閉Socket
                    #endregion
                }
                // Clearing the login flag here makes FFCheckConnect report 211 even if the connect
                // flag was still set.
                isFFOrderLogin = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期下單 連線結束");//下單連線結束
                if (OnFFGeneralReport != null)
                {
                    OnFFGeneralReport("113", "下單連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                }
            }
            catch (Exception ex)
            {
                isFFOrderLogin = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("Error", ex);
                if (OnFFErrorReport != null)
                {
                    OnFFErrorReport("113", "下單連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                }
            }
        }
    }
    #endregion

    #region BKW_FFReceive Work
    partial class ucClient
    {

        #region BKW_FFReceive_Work

        /// <summary>
        /// Foreign receive socket: connect, log in with the sub-login fields, subscribe with keys
        /// that may include a sub-account, route reports and bulletins, and write queued recover
        /// requests.
        /// </summary>
        private void BKW_FFReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.CurrentThread.Name = "BKW_FFRcv";
            string strRecv = "";
            string strSend = "";
            int length = 18;

            DateTime dtALVTime = DateTime.Now;
            DateTime dtTimer = DateTime.Now;

        // Reconnect entry: the foreign receive transforms go back to the default key and the login
        // flag is cleared.
        B_Start:
            Init_EncryptorDecryptor(Init_CryptorType.FFRecev);
            isFFReceiveLogin = false;
            while (!isFFReceiveConnect)//連線未完成前  先停個2秒
            {
                System.Threading.Thread.Sleep(2000);

                if (!FFReceiveConnect())//連線失敗
                {
                    BKW_FFReceive.ReportProgress(1);//回報連線中斷
                    BKW_FFReceive.ReportProgress(6);//回報重新連線
                }
                else//連線成功
                {
                    BKW_FFReceive.ReportProgress(0);//回報連線成功
                    dtALVTime = DateTime.Now;
                }
            }
            if (isFFReceiveConnect && !isFFReceiveLogin)//連線成功但未登入
            {
                #region Send Login
                string strVerifyMode = (g_isVerifyMode) ? "Y" : "N";
                strRecv = "8=Melratix|9={0}";
                strSend = "|35=A|52=" + System.DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") +
                          "|553=" + IDNO + "|554=" + PWD + "|555=" + strVerifyMode + "|556=" + _isAccountLogin + "|557=" + _bhno + "|558=" + this._account + "|20104=" + strisSubLogin +
                          "|20048=" + this.SubCSEQ +
                          "|58=" + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();

                // ComposeFIX fills the inner header length from the Big5 byte count of the login
                // body.
                strSend = ComposeFIX(strRecv, strSend);

                byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FFRecev_Encryptor));

                try
                {
                    myNetworkStream_FFReceive.Write(byWrite, 0, byWrite.Length);
                }
                catch (Exception exS)
                {
                    // A failed login write closes the socket and retries from B_Start after
                    // reporting 214.
                    myTcpClient_FFReceive.Close();
                    isFFReceiveConnect = false;
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("回報連線錯誤", exS);
                    BKW_FFReceive.ReportProgress(1);// 回報連線中斷
                    goto B_Start;
                }
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期回報 Socket 送出: " + MaskLoginPassword(strSend));

                #endregion
            }

            // Each pass reads at most one frame, drains the foreign recover queue, checks the
            // heartbeat and pauses 1 ms.
            while (isFFReceiveConnect)//連線成功
            {
                try
                {
                    #region
                    while (myTcpClient_FFReceive.Available < length && 0 < myTcpClient_FFReceive.Available)
                    {
                        timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                        System.Threading.Thread.Sleep(1);
                        timeEndPeriod(1);
                    }

                    if (myTcpClient_FFReceive.Available >= length)
                    {
                        strRecv = "";
                        byte[] byRead = new byte[length];
                        myNetworkStream_FFReceive.Read(byRead, 0, length);
                        strRecv = System.Text.Encoding.GetEncoding("Big5").GetString(byRead, 0, length);
                        if (strRecv.Contains("Melratix"))
                        {
                            // Characters 13-17 of the header are the body length; a non-numeric
                            // field throws and reconnects.
                            int bodylen = Int32.Parse(strRecv.Substring(13, 5));
                            while (myTcpClient_FFReceive.Available < bodylen)
                            {
                                if (myTcpClient_FFReceive.Client.Poll(0, SelectMode.SelectRead) && myTcpClient_FFReceive.Available == 0) throw new IOException("對方已關閉連線");//本文未收齊即斷線
                                timeBeginPeriod(1);//當buffer小於約定長度時，暫停Thread 1 mini-second.
                                System.Threading.Thread.Sleep(1);
                                timeEndPeriod(1);
                            }
                            if (myTcpClient_FFReceive.Available >= bodylen)
                            {
                                strSend = "";
                                byte[] byRead2 = new byte[bodylen];
                                myNetworkStream_FFReceive.Read(byRead2, 0, bodylen);
                                strSend = System.Text.Encoding.GetEncoding("Big5").GetString(byRead2, 0, bodylen);
                                // A decryption failure yields an empty string, which has no tag 35
                                // and causes a reconnect at the switch.
                                strSend = Decrypt(strSend, FFRecev_Decryptor);
                                if (strSend != "8=Melratix|9=00005|35=0")
                                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info(string.Format("國外期回報 Socket 收取: {0}", MaskLoginPassword(strSend)));
                                //MELRATIX API TO CLIENT PROTOCOL
                                #region  A.3.1回報網路登入驗證結果
                                Dictionary<uint, string> dicTemp = ParseFIX(strSend);
                                // Unlike the domestic worker, this tests the raw message text
                                // rather than the parsed tag 150 when deciding to clear the
                                // foreign signature cache.
                                if (strSend.Contains("150=8") || strSend.Contains("150=P8"))
                                {
                                    FF_EnhancePlainText = "";
                                    FF_EnhanceSignature = "";
                                    FF_EnhanceCertNO = "";
                                }
                                // A message without tag 35 throws KeyNotFoundException here, and
                                // the socket reconnects.
                                switch (dicTemp[35])
                                {
                                    case "0":	//Heartbeat
                                        break;
                                    case "A":	//Login
                                        if (dicTemp[20101] == "0")//登入成功
                                        {
                                            isFFReceiveLogin = true;
                                            BKW_FFReceive.ReportProgress(2);//回報登入驗證成功

                                            string[] strRptAry = dicTemp[20102].Split('\n');
                                            // The session key replaces the default-key transforms
                                            // before the subscription is sent.
                                            FFRecev_Encryptor = CreateEncryptor(dicTemp[20103]);
                                            FFRecev_Decryptor = CreateDecryptor(dicTemp[20103]);

                                            string strInsKey = "";
                                            foreach (string strRptTxt in strRptAry)
                                            {
                                                string[] strRptSplit = strRptTxt.Split(',');

                                                // Lines with fewer than 8 fields add branch plus
                                                // account; longer ones also append field 8, the
                                                // sub-account: "B1", "111" and "S1" give "B1111S1".
                                                if (strRptSplit.Length < 8)
                                                {
                                                    strInsKey += strRptSplit[3] + strRptSplit[4] + ",";
                                                }
                                                else
                                                {
                                                    string multiCseq = strRptSplit[8];
                                                    strInsKey += strRptSplit[3] + strRptSplit[4] + multiCseq + ",";
                                                }
                                            }
                                            // Drops the trailing comma, so the key list has no
                                            // empty last entry.
                                            strInsKey = strInsKey.TrimEnd(',');
                                            //送註冊封包
                                            strRecv = "8=Melratix|9={0}";
                                            strSend = "|35=r|52=" + System.DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff") +
                                                      "|20100=" + strInsKey;// 帳號 + 商品碼表
                                            strSend = ComposeFIX(strRecv, strSend);	//加入Header
                                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期回報 Socket 送出: " + strSend);
                                            byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FFRecev_Encryptor));
                                            // The subscription is written directly on this socket
                                            // rather than queued, so it leaves before any queued
                                            // recover request.
                                            myNetworkStream_FFReceive.Write(byWrite, 0, byWrite.Length);
                                        }
                                        else
                                        {
                                            isFFReceiveConnect = false;
                                            isFFReceiveLogin = false;
                                            myTcpClient_FFReceive.Close();
                                            string strRtnCode = dicTemp[20102];
                                            myFFReceiveErrQueue.Enqueue(strRtnCode);//回報連線失敗

                                            // Retries after 1 s only on the unexpected-error text;
                                            // otherwise it reports 998 and 215, and the worker
                                            // ends.
                                            if (strRtnCode == "非預期錯誤")
                                            {
                                                BKW_FFReceive.ReportProgress(7);//999：非預期錯誤
                                                System.Threading.Thread.Sleep(1000);
                                                goto B_Start;
                                            }
                                            else
                                            {
                                                //登入資料錯誤
                                                BKW_FFReceive.ReportProgress(9);//998：登入回應
                                                BKW_FFReceive.ReportProgress(3);//回報登入驗證失敗
                                            }
                                        }
                                        break;
                                    // The subscription acknowledgement produces the public 116 and
                                    // 102 codes for the foreign side.
                                    case "r":	//Subscribe
                                        BKW_FFReceive.ReportProgress(4);//回報註冊完成
                                        break;
                                    // Execution reports and cancel rejects go to DoFFReceive;
                                    // unlisted types are ignored.
                                    case "8":	//Execution Report
                                    case "9":	//Cancel Reject
                                        myFFReceiveRcvQueue.Enqueue(strSend);
                                        break;
                                    // Queued first, then report 8 makes the handler dequeue and
                                    // raise OnFFBulletinReport.
                                    case "C":	//Bulletin
                                        myFFBulletinRcvQueue.Enqueue(strSend);
                                        BKW_FFReceive.ReportProgress(8);//000：公告
                                        break;
                                    default:
                                        break;
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion
                    // Recover requests from FFOrderRecover and FFSOrderRecover are written here
                    // with the current foreign receive transform.
                    while (myFFReceiveSendQueue.Count > 0)
                    {
                        strSend = myFFReceiveSendQueue.Dequeue().ToString();
                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FFRecev_Encryptor));
                        myNetworkStream_FFReceive.Write(byWrite, 0, byWrite.Length);
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期回報 Socket 送出: " + strSend);

                    }

                    dtTimer = DateTime.Now;
                    // The 30-second heartbeat rule, with the timestamp moving only when a
                    // heartbeat is sent.
                    if (DateTime.Compare(dtTimer.AddSeconds(dALVCKTime), dtALVTime) > 0)
                    {
                        #region Heather 20191111 修正開盤無訊息斷線問題
                        strSend = "8=Melratix|9=00005|35=0";
                        byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(strSend, FFRecev_Encryptor));
                        myNetworkStream_FFReceive.Write(byWrite, 0, byWrite.Length);
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期回報 Socket 送出: " + strSend);
                        dtALVTime = DateTime.Now;
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Any failure closes the socket, reports 214 and reconnects from B_Start.
                    isFFReceiveConnect = false;
                    myTcpClient_FFReceive.Close();//關閉Socket
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("回報連線錯誤", ex);
                    BKW_FFReceive.ReportProgress(1);//回報連線中斷
                    goto B_Start;
                }

                timeBeginPeriod(1);
                System.Threading.Thread.Sleep(1);
                timeEndPeriod(1);

            }
        }
        #endregion

        #region FFReceive_Function
        /// <summary>
        /// Opens the foreign receive connection; unlike the domestic helper, failures are logged at
        /// error level.
        /// </summary>
        private bool FFReceiveConnect()
        {
            try
            {
                myTcpClient_FFReceive = new TcpClient(str_IP, intFFReceive_Port);
                myNetworkStream_FFReceive = myTcpClient_FFReceive.GetStream();
                isFFReceiveConnect = true;
                return true;
            }
            catch (Exception exS)
            {
                isFFReceiveConnect = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("回報連線錯誤", exS);
                return false;
            }
        }
        #endregion

        #region DoFFReceive
        /// <summary>
        /// FFReceive從Server接收回報的處理
        /// </summary>
        private void DoFFReceive()
        {
            // Raises OnFFOrderReport for each queued execution report or cancel reject, on this
            // background thread, alongside DoFFOrderRecv's replies.
            while (true)
            {
                //檢查FFReceiveQueue中是否有資料
                if (myFFReceiveRcvQueue.Count > 0)
                {
                    string strRcv = myFFReceiveRcvQueue.Dequeue().ToString();
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("000：外期 " + strRcv);
                    if (OnFFOrderReport != null)
                    {
                        OnFFOrderReport("000", strRcv);
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFOrderReport is null");
                    }
                }
                else
                {
                    // Plain 1 ms sleep without the timer-resolution calls, like DoFReceive.
                    System.Threading.Thread.Sleep(1);
                }
            }
        }
        #endregion

        #region BKW_FFReceive_ProgressChanged
        /// <summary>
        /// Same progress numbers as the domestic receive handler, raised on the foreign events.
        /// </summary>
        private void BKW_FFReceive_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 0:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("114：外期 回報連線成功");
                    if (OnFFGeneralReport != null)
                    {
                        OnFFGeneralReport("114", "回報連線成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                    }
                    break;
                case 1:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("214：外期 回報連線中斷");
                    if (OnFFErrorReport != null)
                    {
                        OnFFErrorReport("214", "回報連線中斷");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                    }
                    break;
                case 2:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("115：外期 回報登入驗證成功");
                    if (OnFFGeneralReport != null)
                    {
                        OnFFGeneralReport("115", "回報登入驗證成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                    }
                    break;
                case 3:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("215：外期 回報登入驗證失敗");
                    if (OnFFErrorReport != null)
                    {
                        OnFFErrorReport("215", "回報登入驗證失敗");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                    }
                    break;
                // Raises 116 and then 102; 102 is the overall foreign login success.
                case 4:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("116：外期 回報註冊完成");
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("102：外期 登入成功");
                    if (OnFFGeneralReport != null)
                    {
                        OnFFGeneralReport("116", "回報註冊完成");
                        OnFFGeneralReport("102", "登入成功");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                    }
                    break;
                case 6:
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("117：外期 回報重新連線");
                    if (OnFFErrorReport != null)
                    {
                        OnFFErrorReport("117", "回報重新連線");
                    }
                    else
                    {
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                    }
                    break;
                // 7 and 9 drain the same foreign receive error queue, filled just before each
                // report.
                case 7:
                    if (myFFReceiveErrQueue.Count > 0)
                    {
                        string strErrMsg = myFFReceiveErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("999：外期 " + strErrMsg);
                        if (OnFFErrorReport != null)
                        {
                            OnFFErrorReport("999", strErrMsg);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                        }
                    }
                    break;
                // Dequeues one bulletin per report 8.
                case 8:
                    if (myFFBulletinRcvQueue.Count > 0)
                    {
                        string strBulletin = myFFBulletinRcvQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("000：外期 " + strBulletin);

                        if (OnFFBulletinReport != null)
                        {
                            OnFFBulletinReport("000", strBulletin);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFBulletinReport is null");
                        }
                    }
                    break;
                case 9:
                    if (myFFReceiveErrQueue.Count > 0)
                    {
                        string strRsp = myFFReceiveErrQueue.Dequeue().ToString();
                        Dornerel.SDK.Logging.DornerelLogger.Logger.Error("998：外期 " + strRsp);
                        if (OnFFErrorReport != null)
                        {
                            OnFFErrorReport("998", strRsp);
                        }
                        else
                        {
                            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFErrorReport is null");
                        }
                    }
                    break;
            }
        }
        #endregion

        #region BKW_FFReceive_RunWorkerCompleted
        /// <summary>
        /// Sends the foreign receive logout if a socket was opened, closes it, clears the login
        /// flag and reports 118.
        /// </summary>
        private void BKW_FFReceive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (myTcpClient_FFReceive != null)
                {
                    #region Logout
                    // Hard-coded plaintext logout with a five-digit length field, encrypted with
                    // the current foreign receive transform.
                    string head = "8=Melratix|9=00009|35=5|58=";

                    byte[] byWrite = Encoding.GetEncoding("Big5").GetBytes(ComposeEncryptMessage(head, FFRecev_Encryptor));
                    if (myNetworkStream_FFReceive.CanWrite) myNetworkStream_FFReceive.Write(byWrite, 0, byWrite.Length);

                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期登出 Socket 送出: " + head);

                    myTcpClient_FFReceive.Close();//關閉Socket
                    #endregion
                }

                // Clearing the login flag makes FFCheckConnect report 215.
                isFFReceiveLogin = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("國外期回報 連線結束");//回報連線結束
                if (OnFFGeneralReport != null)
                {
                    OnFFGeneralReport("118", "回報連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
                }
            }
            catch (Exception ex)
            {
                // The login flag is cleared on the failure path too, so the reported state matches
                // the closed socket.
                isFFReceiveLogin = false;
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("Error", ex);
                if (OnFFErrorReport != null)
                {
                    OnFFErrorReport("118", "回報連線結束");
                }
                else
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("OnFFErrorReport is null");
                }
            }
        }
        #endregion
    }
    #endregion

    #region API各項功能
    partial class ucClient
    {
        /// <summary>
        /// 查詢帳號(包含匯率 商品代00-NTD)
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryAccountInfo(out string strMsg)
        {
            // Returns the foreign account lines from the order login reply, joined with '\n'. It
            // also rebuilds dicFFAccountID, which the foreign FIX-string order methods need. A
            // line that is too short, a repeated account or a call before the order login ends in
            // "999".
            string strRtnCode = "";
            string m_Message = "";
            try
            {
                #region H3 Codes

                // Iterates the login reply map; before the first foreign order login the map is
                // null, and the catch returns "999".
                foreach (KeyValuePair<string, string> row in _dicFFAccountInfo)
                {
                    m_Message += row.Value + "\n";
                }
                // Lines are joined with '\n' and the trailing newline is trimmed, so callers split
                // on '\n' to get one account per entry.
                strMsg = m_Message.TrimEnd('\n');

                #region 認證檢查

                string[] strRtnAry = strMsg.Split('\n');
                // The certificate map is replaced on every call, so it always reflects the latest
                // login reply.
                dicFFAccountID = new Dictionary<string, string>();
                foreach (string strRtnTxt in strRtnAry)
                {
                    DateTime dtNow = DateTime.Today;//今日時間
                    string dtstart = ""; string dtend = ""; string result = "";
                    // One certificate lookup per account line, using the trimmed ID in field 1;
                    // lines for the same ID repeat the lookup.
                    GetCertStatus(strRtnTxt.Split(',')[1].Trim(), out dtstart, out dtend, out result);
                    if (result.Equals("成功"))
                    {
                        // Today must fall within the certificate's start and end dates, both
                        // inclusive and compared by date only.
                        if (DateTime.Compare(dtNow, DateTime.Parse(dtstart).Date) >= 0 && DateTime.Compare(DateTime.Parse(dtend).Date, dtNow) >= 0)
                        {
                            dicFFAccountID.Add(strRtnTxt.Split(',')[4], "Y");
                        }
                        else
                        {
                            dicFFAccountID.Add(strRtnTxt.Split(',')[4], "N");
                        }
                    }
                    else
                    {
                        // A failed lookup still adds the account, as "N", so the order methods
                        // refuse it with the certificate text rather than finding no entry.
                        dicFFAccountID.Add(strRtnTxt.Split(',')[4], "N");
                    }
                }
                #endregion

                strRtnCode = "000";
                #endregion
            }
            catch (Exception ex)
            {
                strRtnCode = "999";
                strMsg = "其他錯誤";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryAccountInfo Error", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 查詢帳號(包含匯率 商品代00-NTD)
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryAccountInfo(out string strMsg)
        {
            // Domestic twin of FFQueryAccountInfo: returns the domestic login reply lines and
            // rebuilds dicFAccountID, which the domestic FIX-string order methods require.
            string strRtnCode = "";
            string m_Message = "";
            try
            {
                #region H3 Codes

                // Null before the first domestic order login, which makes this query return "999".
                foreach (KeyValuePair<string, string> row in _dicFAccountInfo)
                {
                    m_Message += row.Value + "\n";
                }
                strMsg = m_Message.TrimEnd('\n');

                #region 認證檢查
                string[] strRtnAry = strMsg.Split('\n');
                dicFAccountID = new Dictionary<string, string>();
                foreach (string strRtnTxt in strRtnAry)
                {
                    DateTime dtNow = DateTime.Today;//今日時間
                    string dtstart = ""; string dtend = ""; string result = "";
                    // Field 1 of each line is the ID whose certificate decides the account's "Y"
                    // or "N".
                    GetCertStatus(strRtnTxt.Split(',')[1].Trim(), out dtstart, out dtend, out result);
                    if (result.Equals("成功"))
                    {
                        if (DateTime.Compare(dtNow, DateTime.Parse(dtstart).Date) >= 0 && DateTime.Compare(DateTime.Parse(dtend).Date, dtNow) >= 0)
                        {
                            // Keyed by account number (field 4); a repeated account number throws
                            // and the query returns "999".
                            dicFAccountID.Add(strRtnTxt.Split(',')[4], "Y");
                        }
                        else
                        {
                            dicFAccountID.Add(strRtnTxt.Split(',')[4], "N");
                        }
                    }
                    else
                    {
                        dicFAccountID.Add(strRtnTxt.Split(',')[4], "N");
                    }
                }
                #endregion

                strRtnCode = "000";
                #endregion
            }
            catch (Exception ex)
            {
                strRtnCode = "999";
                strMsg = "其他錯誤";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryAccountInfo Error", ex);
            }
            return strRtnCode;
        }

        /// <summary>
        /// 查詢公告
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryBulletin(string strDate, out string strMsg)
        {
            // Bulletins for the domestic market and the given date from the query service.
            // Failures are only logged, so the code stays empty and the message empty; ""
            // therefore means the call failed before a code was read.
            string strRtnCode = "";
            string m_Message = "";
            try
            {
                #region H3 Codes

                try
                {
                    // "F" selects the domestic market; the date string is passed through
                    // unchecked.
                    string[] args = new string[] { "F", strDate };//SYS_QBulletin
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_QBulletin", args);
                    // ParseXML returns "230" when the reply cannot be parsed, and otherwise the
                    // service's own response code.
                    strRtnCode = ParseXML(result1, out m_Message);
                }
                catch (Exception ex)
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FQueryBulletin Error", ex);
                }

                #endregion
            }
            finally
            {
                // The finally block always assigns the out parameter, so callers get "" rather
                // than a stale value on failure.
                strMsg = m_Message;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 查詢公告
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryBulletin(string strDate, out string strMsg)
        {
            // Foreign bulletin query; identical to FQueryBulletin except for the market argument
            // "FF".
            string strRtnCode = "";
            string m_Message = "";
            try
            {
                #region H3 Codes

                try
                {
                    string[] args = new string[] { "FF", strDate };//SYS_QBulletin
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_QBulletin", args);
                    strRtnCode = ParseXML(result1, out m_Message);
                }
                catch (Exception ex)
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFQueryBulletin Error", ex);
                }
                #endregion
            }
            finally
            {
                strMsg = m_Message;
            }
            return strRtnCode;
        }

        #region Query Function
        /// <summary>
        /// 客戶期貨戶驗證(SYS_QFMarketType) - 10022
        /// </summary>
        /// <param name="IDNO"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        private string QFMarketType(string strIdno, out string strMsg)
        {
            // Market type check for one ID. The reply lines carry the market code in field 2,
            // which CheckMarketType reads; failures are logged and give an empty code.
            string strRtnCode = "";
            string result = "";

            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("客戶期貨戶驗證(SYS_QFMarketType)開始");
            try
            {
                #region H3 Codes

                try
                {
                    string[] args = new string[] { strIdno };//SYS_QFMarketType
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_QFMarketType", args);

                    // On success the message holds one line per record; on a service error it
                    // holds the service's response message instead.
                    strRtnCode = ParseXML(result1, out result);
                }
                catch (Exception ex)
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QFMarketType Error", ex);
                }
                #endregion
            }
            finally
            {
                // The query result is logged at debug level whether or not the call succeeded.
                Dornerel.SDK.Logging.DornerelLogger.Logger.Debug(string.Format("查詢結果: {0}", result));
                strMsg = result;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 客戶API帳號驗證(SYS_Login) - 10001
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private string QSYS_Login(out string result)
        {
            // Service login with the arguments IDNO, an empty field, the password hash, "F" and
            // "1". The 101 events for both markets are raised before the call, so handlers see
            // them even when the login then fails.
            string strRtnCode = "";
            string strMsg = "";

            //查詢服務
            string[] args = new string[] { IDNO, "", PWD, "F", "1" };
            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("客戶帳號登入驗證(SYS_Login)開始");
            if (OnFGeneralReport != null)
            {
                OnFGeneralReport("101", "登入開始");
            }
            else
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
            }
            if (OnFFGeneralReport != null)
            {
                OnFFGeneralReport("101", "登入開始");
            }
            else
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
            }

            try
            {
                #region H3 Codes

                try
                {
                    // Network or service errors are caught below and leave the code empty, which
                    // Login turns into "998".
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_Login", args);
                    strRtnCode = ParseXML(result1, out strMsg);
                }
                catch (Exception ex)
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("SYS_Login Error", ex);
                }
                #endregion
            }
            finally
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Debug(string.Format("查詢結果: {0}", strMsg));
                // The finally block guarantees result is assigned even when GetBillData throws.
                result = strMsg;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 客戶API帳號驗證(SYS_Login2) - 10001
        /// </summary>
        /// <param name="bhno"></param>
        /// <param name="account"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private string QSYS_Login2(string bhno, string account, out string result)
        {
            // Account-based service login: its arguments are an empty ID, the branch, the account,
            // the password hash, "F" and "4". Like QSYS_Login, it raises the 101 events first.
            string strRtnCode = "";
            string strMsg = "";

            //查詢服務
            string[] args = new string[] { "", bhno, account, PWD, "F", "4" };
            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug("客戶帳號登入驗證(SYS_Login2)開始");
            if (OnFGeneralReport != null)
            {
                OnFGeneralReport("101", "登入開始");
            }
            else
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFGeneralReport is null");
            }
            if (OnFFGeneralReport != null)
            {
                OnFFGeneralReport("101", "登入開始");
            }
            else
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Info("OnFFGeneralReport is null");
            }

            try
            {
                #region H3 Codes

                try
                {
                    // The reply lines hold the ID in field 1, which LoginAccount copies into IDNO.
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_Login2", args);
                    strRtnCode = ParseXML(result1, out strMsg);
                }
                catch (Exception ex)
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("SYS_Login2 Error", ex);
                }
                #endregion
            }
            finally
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Debug(string.Format("查詢結果: {0}", strMsg));
                result = strMsg;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 客戶API帳號驗證(SYS_QAccountInfo) - 10002
        /// </summary>
        /// <param name="strMtype"></param>
        /// <param name="strIdno"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        private string QAccountInfo(string strMtype, string strIdno, out string strMsg)
        {
            // Loads the account configuration the order workers parse for ports and the multi
            // flag. The login mode picks the service function, and type "FFS" always uses
            // SYS_QAccountInfo with the sub-account in place of the mode.
            string strRtnCode = "";
            string strMsg1 = "";
            string m_Function = "";
            // "A" and "M" share SYS_QAccountInfo; modes not listed leave the function name empty.
            switch (g_LoginMode)
            {
                case "A":
                case "M":
                    m_Function = "SYS_QAccountInfo";
                    break;
                case "S":
                    m_Function = "SYS_SPEEDYQAccountInfo";
                    break;
                case "V":
                    m_Function = "SYS_VerifyQAccount";
                    break;
            }
            Dornerel.SDK.Logging.DornerelLogger.Logger.Debug(string.Format("客戶API帳號驗證({0})開始", m_Function));

            try
            {
                #region H3 Codes

                #region 查詢帳號

                try
                {
                    // For every type except "FFS", the third argument is the login mode itself.
                    if (strMtype != "FFS")
                    {
                        string[] args = new string[] { strMtype, strIdno, g_LoginMode };
                        string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", m_Function, args);
                        strRtnCode = ParseXML(result1, out strMsg1);
                    }
                    else
                    {
                        // Sub-account configuration: the stored SubCSEQ replaces the login mode as
                        // the third argument.
                        string[] args = new string[] { strMtype, strIdno, this.SubCSEQ };//SYS_QAccountInfo
                        string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_QAccountInfo", args);
                        strRtnCode = ParseXML(result1, out strMsg1);
                    }
                }
                catch (Exception ex)
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QAccountInfo Error", ex);
                }

                #endregion
                #endregion
            }
            finally
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Debug(string.Format("查詢結果: {0}", strMsg1));
                // Returns the reply lines through the out parameter even when the code signals
                // failure, so the workers test the code first.
                strMsg = strMsg1;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 版本驗證(SYS_QVersion) - 10185
        /// </summary>
        /// <param name="strMsg"></param>
        private string QVersion(String strMType, Version vers, out string strRtnMsg)
        {
            strRtnMsg = "";
            string strRtnCode = "";
            string strResult = "";
            
            //以MAJOR Version查詢
            string[] args = new string[] { strMType, vers.Major.ToString() };//SYS_QVersion

            #region H3 Codes

            try
            {
                // The service reply is parsed through ParseXML, and its message is the minimum
                // version string.
                string result = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_QVersion", args);
                string strszResult = ParseXML(result, out strResult);

                if (!strszResult.Equals("無符合之資料"))
                {
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("最低版本: " + strResult);
                    // A message that is not a valid version string throws, and the catch logs it,
                    // leaving the code empty.
                    Version vs = new Version(strResult);

                    // Full four-part comparison: equal versions pass, and any lower part in the
                    // current version makes it too old.
                    if (vers.CompareTo(vs) >= 0)
                    {
                        strRtnCode = "000";
                        strRtnMsg = "成功";
                    }
                    else
                    {
                        strRtnCode = "204";
                        strRtnMsg = "版本過舊，請更新至最新版";
                    }
                }
                else
                {
                    // No minimum version found for this major number: "999".
                    strRtnCode = "999";
                    strRtnMsg = "查無對應版號";
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Error("查無對應版號: " + vers.ToString());
                }
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QVersion Error", ex);
            }
            #endregion

            return strRtnCode;

        }

        /// <summary>
        /// 簽章增強(SYS_QSignEnhance) - 10026
        /// </summary>
        private void QSignEnhance()
        {
            // Reads which markets require enhanced signing for this ID. Lines "F,Y" and "FF,Y"
            // turn on the matching flag. Flags are never turned off here, and a line without a
            // comma throws, is logged, and stops the loop.
            string strMsg = "";
            try
            {
                #region H3 Codes
                // The ID is the only argument, so the setting applies per person, not per account.
                string[] args = new string[] { IDNO };//SYS_QSignEnhance，簽章時需送出此人ID
                string result = BillCenterHelper.GetBillData(strServiceUrl, "API", "SYS_QSignEnhance", args);
                string rtncode = ParseXML(result, out strMsg);

                if (rtncode.Equals("000"))
                {
                    string[] strSigTypes = strMsg.Split('\n');
                    foreach (string strSigType in strSigTypes)
                    {
                        string[] strFType = strSigType.Split(',');
                        // Only the exact pair "F" and "Y" turns on domestic enhancement; any other
                        // value leaves the flag as it was.
                        if (strFType[0] == "F" && strFType[1] == "Y")
                        {
                            isFSignEnhance = true;
                        }
                        else if (strFType[0] == "FF" && strFType[1] == "Y")
                        {
                            isFFSignEnhance = true;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are only logged, leaving whatever flags were set before the failing line.
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("SYS_QSingEnhance Error", ex);
            }
        }
        #endregion

        #region FF Query Function

        /// <summary>
        /// Reports the multi flag read from field 6 of the last foreign configuration line; false
        /// until the foreign order worker has loaded its configuration.
        /// </summary>
        public bool FFQueryMultiFlag()
        {
            return _isFFMulti;
        }
        /// <summary>
        /// Reports the domestic multi flag from the last domestic configuration line.
        /// </summary>
        public bool FQueryMultiFlag()
        {
            return _isFMulti;
        }

        #region Table 2 Query Function

        /// <summary>
        /// (FF_QTOrder) - 50101 查詢委託
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryTOrder(string strBhno, string strCseq, out string strMsg)
        {
            // Query pattern shared by the methods below. The branch/account pair must appear in
            // the login reply list, otherwise "999" and a fixed text come back without calling the
            // service. Service or parse failures leave the code empty and only log.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    // Fourth argument "0" asks for orders; the deal variant sends "2" to the same
                    // function.
                    string[] args = new string[] { strBhno, strCseq, "0", "0" };//FF_QTOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QTOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    // Applied to the message whatever the code; error texts do not have 50 comma
                    // fields and pass through unchanged.
                    strReturn = Amend_FFQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception, such as a null account map before login, leaves the code empty and
                // the message as set so far.
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryTOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        //補上新搓合序號,搓合序號欄位
        private string Amend_FFQueryTOrder(string text)
        {
            // Inserts a "0" after field 17 of every 50-field row, giving 51 fields; rows of other
            // lengths are copied unchanged. "f0,...,f16,f17,...,f49" becomes
            // "f0,...,f16,0,f17,...,f49".
            StringBuilder strReturn = new StringBuilder();
            List<string> TextList = new List<string>();
            foreach (var item in text.Split('\n'))
            {
                TextList.Add(item);
            }

            // Rows are kept in their original order; only their field count is tested.
            foreach (var item in TextList)
            {
                var SplitItem = item.Split(',');
                if (SplitItem.Length == 50)
                {
                    // Take(17) keeps fields 0-16, the ",0," inserts the new field, and Skip(17)
                    // appends the rest starting with the original field 17.
                    strReturn.Append(string.Join(",", SplitItem.Take(17).ToArray()));
                    strReturn.Append(",0,");
                    strReturn.Append(string.Join(",", SplitItem.Skip(17).ToArray()));
                    strReturn.Append("\n");
                }
                else
                {
                    strReturn.Append(string.Format("{0}\n", item));
                }
            }
            // Trims the newline appended after the last row, so the result splits on '\n' like the
            // service reply.
            return strReturn.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// (FF_QHOrder) - 50102 查詢歷史委託
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryHOrder(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // History of foreign orders between two caller-supplied dates, passed through
            // unchecked; rows are padded by Amend_FFQueryTOrder like today's orders.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    // The last argument "0" selects orders; FFQueryHDeal sends "2" for deals.
                    string[] args = new string[] { strBhno, strCseq, "0", strSDate, strEDate, "0" };//FF_QHOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QHOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    strReturn = Amend_FFQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (FF_QTOrder) - 50101 查詢成交(下單類型[次別]=2)
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryTDeal(string strBhno, string strCseq, out string strMsg)
        {
            // Today's foreign deals: the same service function as FFQueryTOrder with "2" in the
            // fourth argument and the same row padding.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, "0", "2" };//FF_QTOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QTOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    strReturn = Amend_FFQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryTDeal Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (FF_QHOrder) - 50102 查詢歷史成交(下單類型[次別]=2)
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryHDeal(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // Foreign deal history between two dates, the same as FFQueryHOrder but with the type
            // argument "2".
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, "0", strSDate, strEDate, "2" };//FF_QHOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QHOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    strReturn = Amend_FFQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHDeal Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }
        /// <summary>
        /// (FFS_QTOrder) - 51101 查詢委託
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryTOrder(string strBhno, string strCseq, string strSubCSEQ, out string strMsg)
        {
            // Sub-account order query: CheckFFSAccount must find the pair and, if given, the
            // sub-account. Rows are padded by Amend_FFSQueryTOrder.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                // An empty sub-account matches on branch and account alone; a non-empty one must
                // also equal field 8 of the account line.
                if (CheckFFSAccount(strBhno, strCseq, strSubCSEQ))
                {
                    // The sub-account sits third in the argument list, before the "0" placeholder
                    // and the type argument.
                    string[] args = new string[] { strBhno, strCseq, strSubCSEQ, "0", "0" };//FFS_QTOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FFS_QTOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    strReturn = Amend_FFSQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFSQueryTOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        //補上新搓合序號,搓合序號欄位
        private string Amend_FFSQueryTOrder(string text)
        {
            // Sub-account version of the row padding: 52-field rows get a "0" after field 19,
            // giving 53 fields; other rows are copied unchanged.
            StringBuilder strReturn = new StringBuilder();
            List<string> TextList = new List<string>();
            foreach (var item in text.Split('\n'))
            {
                TextList.Add(item);
            }

            foreach (var item in TextList)
            {
                var SplitItem = item.Split(',');
                // Only rows of exactly 52 fields are changed, so replies in the 53-field layout
                // pass through untouched.
                if (SplitItem.Length == 52)
                {
                    // Take(19) keeps fields 0-18 before the inserted "0"; Skip(19) appends the
                    // rest.
                    strReturn.Append(string.Join(",", SplitItem.Take(19).ToArray()));
                    strReturn.Append(",0,");
                    strReturn.Append(string.Join(",", SplitItem.Skip(19).ToArray()));
                    strReturn.Append("\n");
                }
                else
                {
                    strReturn.Append(string.Format("{0}\n", item));
                }
            }
            return strReturn.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// (FFS_QHOrder) - 51102 查詢歷史委託
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryHOrder(string strBhno, string strCseq, string strSubCSEQ, string strSDate, string strEDate, out string strMsg)
        {
            // Sub-account order history between two dates, with the same account check and row
            // padding as FFSQueryTOrder.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFSAccount(strBhno, strCseq, strSubCSEQ))
                {
                    string[] args = new string[] { strBhno, strCseq, strSubCSEQ, "0", strSDate, strEDate, "0" };//FFS_QHOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FFS_QHOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    strReturn = Amend_FFSQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFSQueryHOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (FFS_QTOrder) - 51101 查詢成交(下單類型[次別]=2)
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryTDeal(string strBhno, string strCseq, string strSubCSEQ, out string strMsg)
        {
            // Today's sub-account deals: the type argument "2" on FFS_QTOrder.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFSAccount(strBhno, strCseq, strSubCSEQ))
                {
                    string[] args = new string[] { strBhno, strCseq, strSubCSEQ, "0", "2" };//FFS_QTOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FFS_QTOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    strReturn = Amend_FFSQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFS_QTOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (FFS_QHOrder) - 51102 查詢歷史成交
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryHDeal(string strBhno, string strCseq, string strSubCSEQ, string strSDate, string strEDate, out string strMsg)
        {
            // Sub-account deal history: FFS_QHOrder with type "2" and the caller's date range.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFSAccount(strBhno, strCseq, strSubCSEQ))
                {
                    string[] args = new string[] { strBhno, strCseq, strSubCSEQ, "0", strSDate, strEDate, "2" };//FFS_QHOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FFS_QHOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                    strReturn = Amend_FFSQueryTOrder(strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFS_QHOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (F_QTOrder) 國內期查詢委託
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryTOrder(string strBhno, string strCseq, out string strMsg)
        {
            // Domestic orders for today. The account must appear in the domestic login reply;
            // unlike the foreign queries, rows come back without padding.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    // Type "0" selects orders; FQueryTDeal sends "2".
                    string[] args = new string[] { strBhno, strCseq, "0", "0" };//F_QTOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QTOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryTOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (F_QHOrder) 國內期查詢歷史委託
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryHOrder(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // Domestic order history between two dates, passed through unchecked.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, "0", strSDate, strEDate, "0" };//F_QHOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QHOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHOrder Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (F_QTOrder) 國內期查詢成交(下單類型[次別]=2)
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryTDeal(string strBhno, string strCseq, out string strMsg)
        {
            // Today's domestic deals: F_QTOrder with type "2".
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, "0", "2" };//F_QTOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QTOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryTDeal Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// (F_QHOrder) 國內期查詢歷史成交(下單類型[次別]=2)
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryHDeal(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // Domestic deal history: F_QHOrder with type "2".
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, "0", strSDate, strEDate, "2" };//F_QHOrder
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QHOrder", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHDeal Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期保證金 - FF_QQRYSFNAA
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strGroup"></param>
        /// <param name="strTrade"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryMargin(string strBhno, string strCseq, string strGroup, string strTrade, out string strMsg)
        {
            // Foreign margin with group and trade arguments; the check uses CheckFFAccount, so no
            // sub-account is involved despite the FFS name.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    // Branch, account, group and trade go to the service in that order, unchecked.
                    string[] args = new string[] { strBhno, strCseq, strGroup, strTrade };//FF_QQRYSFNAA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QQRYSFNAA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFSQueryMargin Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期保證金 - FF_QRYFINAA
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryMargin(string strBhno, string strCseq, out string strMsg)
        {
            // Foreign margin for one account, with no group or trade arguments.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//FF_QRYFINAA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QRYFINAA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFQueryMargin Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期保證金 - F_QQRYSFINA - 10020
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strCurrency"></param>
        /// <param name="strGroup"></param>
        /// <param name="strTrade"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryMargin(string strBhno, string strCseq, string strCurrency, string strGroup, string strTrade, out string strMsg)
        {
            // Domestic margin; the currency, group and trade arguments go to the service in that
            // order after branch and account.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strCurrency, strGroup, strTrade };//F_QQRYSFINA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QQRYSFINA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryMargin Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期持倉 - FF_QTRYSKEEP
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strGroup"></param>
        /// <param name="strTrade"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryPosition(string strBhno, string strCseq, string strGroup, string strTrade, out string strMsg)
        {
            // Foreign positions with group and trade arguments, authorized by branch and account
            // only.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strGroup, strTrade };//FF_QTRYSKEEP
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QTRYSKEEP", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFSQueryPosition Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期持倉 - FF_QTRYKEEPA
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryPosition(string strBhno, string strCseq, out string strMsg)
        {
            // Foreign positions for one account, with only branch and account as arguments.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//FF_QTRYKEEPA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QTRYKEEPA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFQueryPosition Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期持倉 - F_QQRYSKEEP - 10012
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strGroup"></param>
        /// <param name="strTrade"></param>
        /// <param name="strType"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryPosition(string strBhno, string strCseq, string strGroup, string strTrade, string strType, out string strMsg)
        {
            // Domestic positions; the type argument goes last, after group and trade.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strGroup, strTrade, strType };//F_QQRYSKEEP
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QQRYSKEEP", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryPosition Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期持倉摘要 - F_QQRYKEEPA - 10024
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strType"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryPositionSummary(string strBhno, string strCseq, string strType, out string strMsg)
        {
            // Domestic position summary for one account and a type argument.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strType };//F_QQRYKEEPA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QQRYKEEPA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryPositionSummary Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期持倉摘要 - FF_QARYSKEEP - 23102
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strGroup"></param>
        /// <param name="strTrade"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryPositionSummary(string strBhno, string strCseq, string strGroup, string strTrade, out string strMsg)
        {
            // Foreign position summary with group and trade, authorized like the other foreign
            // queries.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strGroup, strTrade };//FF_QARYSKEEP
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QARYSKEEP", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFSQueryPositionSummary Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期持倉摘要 - FF_QARYKEEPA - 23102
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryPositionIndex(string strBhno, string strCseq, out string strMsg)
        {
            // Foreign summary through FF_QARYKEEPA, with branch and account as its only arguments.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//FF_QARYKEEPA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QARYKEEPA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryPositionIndex Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期持倉摘要 - F_QQRYKEEPC - 10024
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryPositionIndex(string strBhno, string strCseq, out string strMsg)
        {
            // Domestic summary through F_QQRYKEEPC, with branch and account as its only arguments.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//F_QQRYKEEPC
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QQRYKEEPC", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryPositionIndex Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期可沖銷庫存 - FF_QQRYSCOVE - 23055
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strGroup"></param>
        /// <param name="strTrade"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFSQueryOffset(string strBhno, string strCseq, string strGroup, string strTrade, out string strMsg)
        {
            // Foreign offsettable positions with group and trade arguments.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strGroup, strTrade };//FF_QQRYSCOVE
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QQRYSCOVE", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFSQueryOffset Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期可沖銷庫存 - FF_QQRYCOVEA - 23055
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryOffset(string strBhno, string strCseq, out string strMsg)
        {
            // Foreign offsettable positions for one account.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//FF_QQRYCOVEA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QQRYCOVEA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("FFQueryOffset Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期可沖銷庫存 - F_QQRYCOVER - 10021
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryOffset(string strBhno, string strCseq, out string strMsg)
        {
            // Domestic offsettable positions for one account.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//F_QQRYCOVER
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QQRYCOVER", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryOffset Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期歷史沖銷紀錄 - FF_QHFFTRH - 23200
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryHisOffset(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // Foreign offset history between two dates; the dates go to the service as given.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strSDate, strEDate };//FF_QHFFTRH
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QHFFTRH", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHisOffset Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期歷史沖銷紀錄 - F_QHFTRH - 20106
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryHisOffset(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // Domestic offset history between two caller dates.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strSDate, strEDate };//F_QHFTRH
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QHFTRH", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHisOffset Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        #region 20150113 Added
        /// <summary>
        /// 國外期保證金 - FC_QQRYMNYAL -23202
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryDeposit(string strBhno, string strCseq, out string strMsg)
        {
            // Foreign deposit query through FC_QQRYMNYAL, authorized against the foreign account
            // list.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//FC_QQRYMNYAL
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FC_QQRYMNYAL", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }

            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryDeposit Error", ex);
            }

            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 国內外期保證金 - FC_QQRYMNYAL -10025
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryDeposit(string strBhno, string strCseq, out string strMsg)
        {
            // Same service function as FFQueryDeposit but authorized against the domestic account
            // list, so the two differ only in which login's accounts are accepted.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq };//FC_QQRYMNYAL
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FC_QQRYMNYAL", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryDeposit Error", ex);
            }

            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;

        }

        /// <summary>
        /// 国外期客戶每日對帳單 - FF_QCASHA -23203
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryHisDeposit(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // Foreign daily statement between two dates.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strSDate, strEDate };//FF_QCASHA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QCASHA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHisDeposit Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 国内外期客戶每日對帳單 - FC_QCASHA -10026
        /// </summary>
        /// <param name="strBhno"></param>
        /// <param name="strCseq"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryHisDeposit(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg)
        {
            // Statement through FC_QCASHA between two dates, authorized against the domestic
            // accounts.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                if (CheckFAccount(strBhno, strCseq))
                {
                    string[] args = new string[] { strBhno, strCseq, strSDate, strEDate };//FC_QCASHA
                    string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FC_QCASHA", args);
                    strRtnCode = ParseXML(result1, out strReturn);
                }
                else
                {
                    strRtnCode = "999";
                    strReturn = "該查詢帳號未授權";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryHisDeposit Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }
        #endregion
        #endregion

        #region 匯率\商品查詢
        /// <summary>
        /// 國外期商品幣別 - FF_QExchange - 20060
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryExchange(out string strMsg)
        {
            // Foreign commodity currencies; it needs no account, so it works as soon as the
            // service URL is set.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes

                // An empty argument array, since the function takes no parameters.
                string[] args = new string[] { };//FF_QExchange
                string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QExchange", args);
                strRtnCode = ParseXML(result1, out strReturn);
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryExchange Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期商品代號 - FF_QCommo - 23031
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryCommo(out string strMsg)
        {
            // Foreign commodity codes; no account check and no arguments.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes

                string[] args = new string[] { };//FF_QCommo
                string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QCommo", args);
                strRtnCode = ParseXML(result1, out strReturn);
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryExchange Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國外期商品代號年月 - FF_QCommoYM - 23032
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryCommoYM(out string strMsg)
        {
            // Foreign commodity year-months; no account check.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes

                string[] args = new string[] { };//FF_QCommoYM
                string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QCommoYM", args);
                strRtnCode = ParseXML(result1, out strReturn);
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryCommoYM Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期商品代號 - F_QCommo
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryCommo(out string strMsg)
        {
            // Domestic commodity codes; no account check.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes

                string[] args = new string[] { };//F_QCommo
                string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QCommo", args);
                strRtnCode = ParseXML(result1, out strReturn);
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryExchange Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        /// <summary>
        /// 國內期商品代號年月 - F_QCommoYM
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryCommoYM(out string strMsg)
        {
            // Domestic commodity year-months; no account check.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes

                string[] args = new string[] { };//F_QCommoYM
                string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QCommoYM", args);
                strRtnCode = ParseXML(result1, out strReturn);
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryCommoYM Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }
        /// <summary>
        /// 國外期匯率查詢 - FF_QCURRATE - 23206
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FFQueryCurrencyRate(out string strMsg)
        {
            // Foreign exchange rates; no account check and no arguments.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                string[] args = new string[] {  };//FF_QCURRATE
                string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "FF_QCURRATE", args);
                strRtnCode = ParseXML(result1, out strReturn);
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("QueryCurrencyRate Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }
        #endregion

        /// <summary>
        /// 查詢即時報價 10074
        /// </summary>
        /// <param name="strQuote"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public string FQueryQuote(string strQuote, out string strMsg)
        {
            // Real-time quote lookup; the caller's string is the only argument, and there is no
            // account check.
            string strRtnCode = "";
            string strReturn = "";
            try
            {
                #region H3 Codes
                string[] args = new string[] { strQuote };
                string result1 = BillCenterHelper.GetBillData(strServiceUrl, "API", "F_QQuoteInfo", args);
                strRtnCode = ParseXML(result1, out strReturn);
                #endregion
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("F_QQuoteInfo Error", ex);
            }
            finally
            {
                strMsg = strReturn;
            }
            return strRtnCode;
        }

        #endregion

        #region API Parser Function

        #region Private function
        #region XML Parser
        /// <summary>
        /// 解析XML
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        private string ParseXML(string strXML, out string strMsg)
        {
            // Reads the service reply: respcode gives the code; on "000" the text of every <l>
            // node is joined with '\n', otherwise respmsg is the message. Any load or lookup
            // failure gives "230" with an empty message.
            string strDescription = "";
            string strRtnCode = "";

            try
            {
                #region H3 Codes
                //解析XML文件
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external resources referenced by the reply's DTD are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strXML);

                // A reply without respcode makes SelectSingleNode return null, which throws and
                // yields "230".
                strRtnCode = xmlDoc.SelectSingleNode("//respcode").InnerText;

                if (strRtnCode == "000")
                {
                    try
                    {
                        // Every <l> anywhere in the document is a row; "//l" does not care where
                        // it is nested.
                        XmlNodeList xnTemp = xmlDoc.SelectNodes("//l");
                        foreach (XmlNode xnText in xnTemp)
                        {
                            strDescription += xnText.InnerText + "\n";
                        }

                        // Trims the trailing newline, so "a\nb\n" becomes "a\nb" and splitting on
                        // '\n' gives exactly the rows.
                        strDescription = strDescription.TrimEnd('\n');
                    }
                    catch
                    {
                        // A failure while collecting rows empties the message but keeps the "000"
                        // code.
                        strDescription = "";
                    }
                }
                else
                {
                    // Error replies carry their text in respmsg; a missing respmsg throws and
                    // turns the code into "230".
                    strDescription = xmlDoc.SelectSingleNode("//respmsg").InnerText;
                }
                #endregion
            }
            catch (Exception ex)
            {
                strRtnCode = "230";
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("ParseXML Error", ex);
            }
            finally
            {
                strMsg = strDescription;
            }
            return strRtnCode;
        }
        #endregion


        #region FIX Function
        /// <summary>
        /// 解析FIX文件
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private Dictionary<uint, string> ParseFIX(string message)
        {
            // Turns "8=X|9=00005|35=0" into {8:"X", 9:"00005", 35:"0"}. Pieces without '=' or
            // without a numeric tag are skipped, and the first occurrence of a tag wins over later
            // ones.
            Dictionary<uint, string> dicMessage = new Dictionary<uint, string>();
            uint number = 0;
            string[] delimitedMsg = message.Split('|');
            foreach (string param in delimitedMsg)
            {
                // Splitting on the first '=' only keeps '=' inside values, such as Base64 padding
                // in a key.
                string[] info = param.Split(new char[] { '=' }, 2);//將Data切割開
                if (info.Length != 2)
                {
                    continue;
                }
                // Non-numeric tags, and empty pieces such as the one before a leading '|', are
                // skipped rather than treated as errors.
                if (!uint.TryParse(info[0], out number))
                {
                    continue;
                }
                // Duplicates keep the first value, so a caller string repeating a fixed tag does
                // not replace the fixed one.
                if (dicMessage.ContainsKey(number))
                {
                    continue;
                }
                dicMessage.Add(number, info[1]);
            }
            return dicMessage;
        }

        /// <summary>
        /// 組合FIX文件
        /// </summary>
        /// <param name="strHead"></param>
        /// <param name="strBody"></param>
        /// <returns></returns>
        private string ComposeFIX(string strHead, string strBody)
        {
            // Fills {0} with the Big5 byte length of the body, padded to five digits: body "|35=0"
            // is 5 bytes and gives "...|9=00005|35=0", exactly the heartbeat constant the workers
            // compare against.
            strHead = string.Format(strHead, System.Text.Encoding.GetEncoding("Big5").GetBytes(strBody).Length.ToString().PadLeft(5, '0'));
            return strHead + strBody;
        }
        #endregion
        #endregion

        #region Check Account
        private bool CheckFAccount(string Bhno, string Cseq)
        {
            // True when some domestic login reply line has the trimmed branch in field 3 and the
            // trimmed account in field 4. Both comparisons are evaluated on every line; a line
            // with fewer than five fields throws to the caller.
            bool boolRtnFlag = false;
            foreach (KeyValuePair<string, string> row in _dicFAccountInfo)
            {
                string[] strRtnAry = row.Value.Split(',');
                // Only the inputs are trimmed; the reply fields are compared as stored.
                if (strRtnAry[3] == Bhno.Trim() & strRtnAry[4] == Cseq.Trim())
                {
                    boolRtnFlag = true;
                    break;
                }
            }
            return boolRtnFlag;
        }
        private bool CheckFFAccount(string Bhno, string Cseq)
        {
            // Foreign version of CheckFAccount over the foreign login reply; a null map before
            // login throws to the caller's catch.
            bool boolRtnFlag = false;
            foreach (KeyValuePair<string, string> row in _dicFFAccountInfo)
            {
                string[] strRtnAry = row.Value.Split(',');
                if (strRtnAry[3] == Bhno.Trim() & strRtnAry[4] == Cseq.Trim())
                {
                    boolRtnFlag = true;
                    break;
                }
            }
            return boolRtnFlag;
        }
        /// <summary>
        /// 檢查子帳號
        /// </summary>
        /// <param name="Bhno"></param>
        /// <param name="Cseq"></param>
        /// <param name="SubCseq"></param>
        /// <returns></returns>
        private bool CheckFFSAccount(string Bhno, string Cseq, string SubCseq)
        {
            // Sub-account check: with an empty sub-account it matches branch and account as
            // CheckFFAccount does, otherwise field 8 of the same line must equal the sub-account
            // exactly, untrimmed.
            bool boolRtnFlag = false;
            foreach (KeyValuePair<string, string> row in _dicFFAccountInfo)
            {
                string[] strRtnAry = row.Value.Split(',');
                if (SubCseq == "")
                {
                    if (strRtnAry[3] == Bhno.Trim() & strRtnAry[4] == Cseq.Trim())
                    {
                        boolRtnFlag = true;
                        break;
                    }
                }
                else
                {
                    // A line with fewer than nine fields throws here when a sub-account is given,
                    // and the query's catch then only logs.
                    if (strRtnAry[3] == Bhno.Trim() & strRtnAry[4] == Cseq.Trim() && strRtnAry[8] == SubCseq)
                    {
                        boolRtnFlag = true;
                        break;
                    }
                }
            }
            return boolRtnFlag;
        }
        #endregion

        #region Check Version
        private string CheckVersion(out string result)
        {
            // The running assembly's file version is the value compared with the service's
            // minimum; a version string that Version cannot parse throws to Login.
            string m_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
            Dornerel.SDK.Logging.DornerelLogger.Logger.Info("目前版本: " + m_Version);  
            // Always checks against the "F" market entry, even for foreign-only use.
            string strRtnCode = QVersion("F", new Version(m_Version), out result);
            return strRtnCode;
        }
        #endregion

        #region Check MarketType
        private string CheckMarketType(string IDNO, out string result)
        {
            // Runs the market type query. On failure it raises 104 on both error events; on
            // success it empties both account maps and sets the open flags from field 2 of each
            // line: "A" both markets, "I" domestic, "O" foreign.
            string strReturn = "";
            strReturn = QFMarketType(IDNO, out result);
            if (strReturn != "000")
            {
                // The 104 log lines are written only when a handler exists; the log and the event
                // go together.
                if (OnFErrorReport != null)
                {
                    OnFErrorReport("104", string.Format("取得權限錯誤:{0}", result));
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("104：內期 未開期貨戶");
                }
                if (OnFFErrorReport != null)
                {
                    OnFFErrorReport("104", string.Format("取得權限錯誤:{0}", result));
                    Dornerel.SDK.Logging.DornerelLogger.Logger.Info("104：外期 未開期貨戶");
                }
            }
            else
            {
                #region 檢查
                string[] strRecord = result.Split('\n');
                // Both maps start empty here, so CheckFAccount and CheckFFAccount find nothing
                // until the order logins refill them.
                _dicFAccountInfo = new Dictionary<string, string>();
                _dicFFAccountInfo = new Dictionary<string, string>();
                foreach (string strContent in strRecord)
                {
                    // A line with fewer than three fields throws out of this method and out of the
                    // login call.
                    string[] strTypes = strContent.Split(',');
                    //A:國內外期
                    //I:國內期
                    //O:國外期
                    if (strTypes[2] == "A")
                    {
                        // Flags are only ever set, so a market opened by an earlier login stays
                        // open for later logins in the same instance.
                        _isFOpen = true;
                        _isFFOpen = true;
                    }
                    else if (strTypes[2] == "I")
                    {
                        _isFOpen = true;
                    }
                    else if (strTypes[2] == "O")
                    {
                        _isFFOpen = true;
                    }
                }
                #endregion
            }
            // The market query's own code is returned, so Login stops on anything other than
            // "000".
            return strReturn;
        }
        #endregion

        #region Default Function 編碼 解碼 加密 解密
        /// <summary>
        /// 組合後加密封包
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        public static string ComposeEncryptMessage(string strMsg, ICryptoTransform Encryptor)
        {
            // Encrypts the whole plaintext message, including its inner header, and adds an outer
            // header with the Base64 length. The 23-character heartbeat becomes 46 UTF-16 bytes,
            // padded to 48, then 64 Base64 characters, so the frame starts "...|9=00064".
            string strEncryptMsg = Encrypt(strMsg, Encryptor);
            string strHead = "8=Melratix|9={0}";
            // Base64 is ASCII, so the Big5 byte count equals the character count and the receiver
            // can read exactly that many bytes.
            strHead = string.Format(strHead, System.Text.Encoding.GetEncoding("Big5").GetBytes(strEncryptMsg).Length.ToString().PadLeft(5, '0'));
            return strHead + strEncryptMsg;
        }

        /// <summary>
        /// 建立ENCRYPTOR
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static ICryptoTransform CreateEncryptor(string key)
        {
            // Derives a 16-byte key from the MD5 digest of the key string's UTF-16 bytes. The same
            // digest serves as the IV, so both ends build identical transforms from the same key
            // string, with Rijndael's default 128-bit block, CBC mode and PKCS7 padding.
            RijndaelManaged rijndael = new RijndaelManaged();
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // UTF-16 bytes are hashed, so the same key text in another encoding would give a
            // different key.
            byte[] byKeyText = Encoding.Unicode.GetBytes(key);

            byte[] byKeys = md5.ComputeHash(byKeyText);
            byte[] ivec = md5.ComputeHash(byKeyText);

            // The transform is reused for every message on its socket until the worker replaces
            // it.
            return rijndael.CreateEncryptor(byKeys, ivec);
        }

        /// <summary>
        /// 建立有KEY的DECRYPTOR
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static ICryptoTransform CreateDecryptor(string key)
        {
            // Mirror of CreateEncryptor; a key string differing by even one character gives a
            // different digest, and decryption then fails.
            RijndaelManaged rijndael = new RijndaelManaged();
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] byKeyText = Encoding.Unicode.GetBytes(key);

            byte[] byKeys = md5.ComputeHash(byKeyText);
            byte[] ivec = md5.ComputeHash(byKeyText);

            // The decryptor must come from the same key string as the peer's encryptor, which is
            // why both ends switch to the tag 20103 key together after login.
            return rijndael.CreateDecryptor(byKeys, ivec);
        }

        /// <summary>
        /// 明文加密
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText, ICryptoTransform Encryptor)
        {
            // UTF-16 bytes go through one TransformFinalBlock call and come back as Base64. On any
            // failure the error is logged and alerted, and "" is returned, which
            // ComposeEncryptMessage sends as a frame of length 00000.
            string strReturn = "";
            try
            {
                byte[] byPlainText = Encoding.Unicode.GetBytes(plainText);

                byte[] byCipherText = Encryptor.TransformFinalBlock(byPlainText, 0, byPlainText.Length);

                // Base64 keeps the ciphertext free of '|' and '=' in the middle, so it survives
                // the Big5 framing; only the trailing padding may contain '='.
                strReturn = Convert.ToBase64String(byCipherText);
            }
            catch(Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("明文加密錯誤:" + ex.ToString());
                Dornerel.SDK.Logging.DornerelLogger.Alert("9999", "明文加密錯誤", ex.ToString());
            }

            return strReturn;
        }

        /// <summary>
        /// 有KEY的解密   
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="Decryptor"></param>
        /// <returns></returns>
        public static string Decrypt(string cipherText, ICryptoTransform Decryptor)
        {
            // Reverses Encrypt: Base64 decode, one TransformFinalBlock call, UTF-16 decode. A bad
            // Base64 string or a wrong key is logged and alerted, and "" is returned, which the
            // receive workers then fail to parse and reconnect.
            string strReturn = "";
            try
            {
                // Throws FormatException on text that is not Base64, which lands in the catch
                // below.
                byte[] byCipherText = Convert.FromBase64String(cipherText);

                byte[] byPlainText = Decryptor.TransformFinalBlock(byCipherText, 0, byCipherText.Length);

                // The plaintext is read as UTF-16, matching Encrypt, so both ends must use Unicode
                // encoding for message text.
                strReturn = Encoding.Unicode.GetString(byPlainText);
            }
            catch (Exception ex)
            {
                Dornerel.SDK.Logging.DornerelLogger.Logger.Error("密文解密錯誤:" + ex.ToString());
                Dornerel.SDK.Logging.DornerelLogger.Alert("9999", "密文解密錯誤", ex.ToString());
            }
            return strReturn;
        }
        #endregion
        #endregion

        /// <summary>
        /// 設定應用驗證模式
        /// </summary>
        /// <param name="isVerifyMode">是否為應用驗證模式</param> 
        internal void SetApplyVerifyMode(bool isVerifyMode)
        {
            // Read when a login message is built (tag 555) and when a domestic new order is built
            // (tag 10000), so it must be set before those calls to take effect.
            this.g_isVerifyMode = isVerifyMode;
        }
    }
    #endregion
}
