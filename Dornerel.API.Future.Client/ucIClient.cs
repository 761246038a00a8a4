/*
 * Declares the COM-visible contract of a futures trading client. It covers logging in and out,
 * connection checks, order entry, and queries over accounts, orders, deals, margin, positions,
 * offsets, deposits, quotes, bulletins and certificates, in F-prefixed and FF-prefixed families.
 * Most members return a string and also hand back a message through the out parameter strMsg, so a
 * caller has two outputs to inspect per call. The order methods take the whole order as a single
 * string parameter, not one of the typed OrderFormat classes.
 */
using System.Runtime.InteropServices;

namespace Dornerel.API.Future.Client
{
    /// <summary>
    /// The fixed Guid gives the interface a stable COM identity, so changing it breaks any client
    /// bound to the old identifier. EditorBrowsable(Never) only hides it from IntelliSense and does
    /// not block its use.
    /// </summary>
    [Guid("85ABD551-B823-48C2-B247-28692C6EAB50")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public interface ucIClient
    {
        /// <summary>
        /// 登入
        /// </summary>
        /// <param name="strIdno">username</param>
        /// <param name="strPwd">password</param>
        /// <param name="strIP">IP</param>
        /// <param name="strMsg">message</param>
        string Login(string strIdno, string strPwd, string strIP, out string strMsg);

        /// <summary>
        /// Takes a bhno and an account number in place of the single strIdno that Login takes, and
        /// reports through strMsg the same way.
        /// </summary>
        string LoginAccount(string bhno, string account, string pwd, string ip, out string strMsg);

        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="strMsg">message</param>
        string Logout(out string strMsg);

        /// <summary>
        /// 设置日志根目录
        /// </summary>
        /// <param name="path">路径</param>
        void SetLogRootPath(string path);

        /// <summary>
        /// One of two connection checks; FFCheckConnect further down is the FF-prefixed counterpart
        /// with the same signature.
        /// </summary>
        string FCheckConnect(out string strMsg);

        string FQueryAccountInfo(out string strMsg);

        /// <summary>
        /// Returns only a bool and has no strMsg, so unlike the string-returning members it cannot
        /// pass a message back to the caller.
        /// </summary>
        bool FQueryMultiFlag();

        string FQueryCommo(out string strMsg);

        string FQueryCommoYM(out string strMsg);

        /// <summary>
        /// The order arrives as one string, so nothing in the signature checks its fields; the
        /// returned string and strMsg are the only feedback.
        /// </summary>
        string FOrderNew(string strOrder, out string strMsg);

        /// <summary>
        /// Quantity change, price change and delete all share FOrderNew's signature, so the method
        /// called, not the parameter types, selects the action.
        /// </summary>
        string FOrderChangeQty(string strOrder, out string strMsg);

        string FOrderChangePrice(string strOrder, out string strMsg);

        string FOrderDelete(string strOrder, out string strMsg);

        /// <summary>
        /// strSeqStart and strSeqEnd bound the range of orders to recover for one bhno and cseq.
        /// </summary>
        string FOrderRecover(string strBhno, string strCseq, string strSeqStart, string strSeqEnd,
            out string strMsg);

        string FQueryTOrder(string strBhno, string strCseq, out string strMsg);

        /// <summary>
        /// Matches FQueryTOrder plus a strSDate and strEDate pair. The same pairing of an undated
        /// and a dated query repeats for deals, offsets and deposits.
        /// </summary>
        string FQueryHOrder(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        string FQueryTDeal(string strBhno, string strCseq, out string strMsg);

        string FQueryHDeal(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        /// <summary>
        /// Unlike most queries, margin adds strCurrency, strGroup and strTrade filters on top of
        /// bhno and cseq.
        /// </summary>
        string FQueryMargin(string strBhno, string strCseq, string strCurrency, string strGroup, string strTrade,
            out string strMsg);

        /// <summary>
        /// Adds strGroup, strTrade and strType filters; FQueryPositionSummary below keeps only
        /// strType.
        /// </summary>
        string FQueryPosition(string strBhno, string strCseq, string strGroup, string strTrade, string strType,
            out string strMsg);

        string FQueryPositionSummary(string strBhno, string strCseq, string strType, out string strMsg);

        string FQueryPositionIndex(string strBhno, string strCseq, out string strMsg);

        string FQueryOffset(string strBhno, string strCseq, out string strMsg);

        string FQueryHisOffset(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        string FQueryDeposit(string strBhno, string strCseq, out string strMsg);

        string FQueryHisDeposit(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        /// <summary>
        /// The only F-prefixed query keyed by a commodity code instead of bhno and cseq.
        /// </summary>
        string FQueryQuote(string strCommo, out string strMsg);

        /// <summary>
        /// Begins the FF-prefixed set, which repeats many F-prefixed calls. It adds FS-prefixed
        /// variants that take an extra strSubCseq or strSubCSEQ parameter. It ends with certificate
        /// calls that return several out values besides strMsg.
        /// </summary>
        string FFCheckConnect(out string strMsg);

        //FFOrderNew
        string FFOrderNew(string strOrder, out string strMsg);

        //FFOrderChangeQty
        string FFOrderChangeQty(string strOrder, out string strMsg);

        //FFOrderDelete
        string FFOrderDelete(string strOrder, out string strMsg);

        //FFOrderRecover
        string FFOrderRecover(string strBhno, string strCseq, string strSeqStart, string strSeqEnd, out string strMsg);

        //FFSOrderRecover
        string FFSOrderRecover(string strBhno, string strCseq, string strSubCseq, string strSeqStart, string strSeqEnd,
            out string strMsg);

        //FFQueryAccountInfo
        string FFQueryAccountInfo(out string strMsg);

        //FFQueryBulletin
        string FFQueryBulletin(string strDate, out string strMsg);

        //FQueryBulletin
        string FQueryBulletin(string strDate, out string strMsg);

        //FFQueryMultiFlag
        bool FFQueryMultiFlag();

        //FFQueryTOrder
        string FFQueryTOrder(string strBhno, string strCseq, out string strMsg);

        //FFQueryHOrder     
        string FFQueryHOrder(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        //FFQueryTDeal
        string FFQueryTDeal(string strBhno, string strCseq, out string strMsg);

        //FFQueryHDeal
        string FFQueryHDeal(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        //FFSQueryTOrder
        string FFSQueryTOrder(string strBhno, string strCseq, string strSubCSEQ, out string strMsg);

        //FFSQueryHOrder
        string FFSQueryHOrder(string strBhno, string strCseq, string strSubCSEQ, string strSDate, string strEDate,
            out string strMsg);

        //FFSQueryTDeal
        string FFSQueryTDeal(string strBhno, string strCseq, string strSubCSEQ, out string strMsg);

        //FFSQueryHDeal
        string FFSQueryHDeal(string strBhno, string strCseq, string strSubCSEQ, string strSDate, string strEDate,
            out string strMsg);

        //FFQueryMargin
        string FFQueryMargin(string strBhno, string strCseq, out string strMsg);

        //FFQueryPosition
        string FFQueryPosition(string strBhno, string strCseq, out string strMsg);

        //FFQueryPositionIndex
        string FFQueryPositionIndex(string strBhno, string strCseq, out string strMsg);

        //FFQueryOffset
        string FFQueryOffset(string strBhno, string strCseq, out string strMsg);

        //FFQueryHisOffset
        string FFQueryHisOffset(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        //FFQueryDeposit
        string FFQueryDeposit(string strBhno, string strCseq, out string strMsg);

        //FFQueryHisDeposit
        string FFQueryHisDeposit(string strBhno, string strCseq, string strSDate, string strEDate, out string strMsg);

        //FFQueryExchange
        string FFQueryExchange(out string strMsg);

        //FFQueryCommo
        string FFQueryCommo(out string strMsg);

        //FFQueryCommoYM
        string FFQueryCommoYM(out string strMsg);

        //FFQueryCurrencyRate
        string FFQueryCurrencyRate(out string strMsg);

        //LoginSubAccount
        string LoginSubAccount(string strIdno, string strCseq, string strPwd, string strIP, out string strMsg);

        //FFSQueryMargin
        string FFSQueryMargin(string strBhno, string strCseq, string strGroup, string strTrade, out string strMsg);

        //FFSQueryPosition
        string FFSQueryPosition(string strBhno, string strCseq, string strGroup, string strTrade, out string strMsg);

        //FFSQueryPositionSummary
        string FFSQueryPositionSummary(string strBhno, string strCseq, string strGroup, string strTrade,
            out string strMsg);

        //FFSQueryOffset
        string FFSQueryOffset(string strBhno, string strCseq, string strGroup, string strTrade, out string strMsg);

        //凭证验证
        string GetCertStatus(string strIDNO, out string strStartDate, out string strExpireDate, out string strMsg);

        //Signature
        string GetSignature(string strIDNO, string strData, out string strSignature, out string strCertNo,
            out string strMsg);
    }
}
