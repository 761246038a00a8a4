using System;
using System.Web;

namespace Dornerel.SDK.Utility
{
    #region SYS
    /// <summary>
    /// A plain data record. Every field is a string, so a default instance holds null, not "".
    /// [Serializable] lets runtime formatters such as BinaryFormatter write it out, and that keeps
    /// working only while every field type is itself serializable.
    /// </summary>
    [Serializable]
    public struct SYS_QBUNAU
    {
        /// <summary>
        /// 訊息類型
        /// </summary>
        public string mtype;
        /// <summary>
        /// 身分證字號
        /// </summary>
        public string idno;
        /// <summary>
        /// 客戶代號
        /// </summary>
        public string cseq;
        /// <summary>
        /// 交易類別
        /// </summary>
        public string stype;
        /// <summary>
        /// 客戶姓名
        /// </summary>
        public string name;
        /// <summary>
        /// 交易狀態
        /// </summary>
        public string sstatus;
        /// <summary>
        /// 語音單筆筆數
        /// </summary>
        public string voice;
        /// <summary>
        /// PDF檔案名稱
        /// </summary>
        public string pdfname;
        /// <summary>
        /// 語音單檔名
        /// </summary>
        public string voicename;
        /// <summary>
        /// 保留欄
        /// </summary>
        public string memo1;
        /// <summary>
        /// 保留欄
        /// </summary>
        public string memo2;
        /// <summary>
        /// 保留欄
        /// </summary>
        public string memo3;
    }

    /// <summary>
    /// loginFlag is text, not a bool. Which values mean success is decided by the code that fills
    /// and reads it. This type checks nothing.
    /// </summary>
    [Serializable]
    public struct SYS_Login
    {
        /// <summary>
        /// 訊息類別
        /// </summary>
        public string mtype;
        /// <summary>
        /// 身份證字號
        /// </summary>
        public string idno;
        /// <summary>
        /// 姓名
        /// </summary>
        public string name;
        /// <summary>
        /// 分公司號
        /// </summary>
        public string bhno;
        /// <summary>
        /// 客戶代號
        /// </summary>
        public string cseq;
        /// <summary>
        /// 登錄業務
        /// </summary>
        public string sales;
        /// <summary>
        /// 是否登入成功
        /// </summary>
        public string loginFlag;

    }
    /// <summary>
    /// Holds only the branch, customer and message type keys, all strings that default to null. It
    /// is separate from SYS_Login, so it has to be copied over field by field.
    /// </summary>
    [Serializable]
    public struct SYS_QFMarketType
    {
        /// <summary>
        /// 分公司號
        /// </summary>
        public string  bhno;
        /// <summary>
        /// 客戶帳號
        /// </summary>
        public string cseq;
        /// <summary>
        /// 訊息類型
        /// </summary>
        public string mtype;
    }
    #endregion

    #region Status

    /// <summary>
    /// A response status record. Code, message, date and time are all kept as text, and no format
    /// is enforced here.
    /// </summary>
    [Serializable]
    public struct ServiceStatus
    {

        /// <summary>
        /// Kept as text, so "0" and "00" compare as different values.
        /// </summary>
        public string respcode;

        /// <summary>
        /// Free text, kept as received. It may be null in a default instance.
        /// </summary>
        public string respmsg;

        /// <summary>
        /// The date and time are separate strings. Any parsing or combining into a DateTime is left
        /// to the caller.
        /// </summary>
        public string respdate;

        /// <summary>
        /// Read together with respdate; this type does not link the two.
        /// </summary>
        public string resptime;
    }
    #endregion

    #region Order

    /// <summary>
    /// A struct with over forty fields. Every assignment or by-value argument copies all of them,
    /// and changes to a copy never reach the original. Prices and quantities are strings and must
    /// be parsed before any arithmetic. Fields ending in 1 and 2 describe two legs, alongside the
    /// order-level bs, price, dprice and dqty.
    /// </summary>
    [Serializable]
    public struct F_QTOrder
    {
        #region Con's Member
        /// <summary>
        /// 交易日
        /// </summary>
        public string tdate;
        /// <summary>
        /// 委託書號
        /// </summary>
        public string seqno;
        /// <summary>
        /// 委託時間
        /// </summary>
        public string otime;
        /// <summary>
        /// 回應時間
        /// </summary>
        public string rtime;
        /// <summary>
        /// 送出時間
        /// </summary>
        public string ktime;
        /// <summary>
        /// 成交回報時間
        /// </summary>
        public string cptime;
        /// <summary>
        /// 刪改回報時間
        /// </summary>
        public string cqtime;
        /// <summary>
        /// 狀態時間
        /// </summary>
        public string dtime;
        /// <summary>
        /// 交易所委託書號
        /// </summary>
        public string desq;
        /// <summary>
        /// 分公司號
        /// </summary>
        public string bhno;
        /// <summary>
        /// 客戶代號
        /// </summary>
        public string cseq;
        /// <summary>
        /// 商品市場
        /// </summary>
        public string mtype;
        /// <summary>
        /// 單式價差
        /// </summary>
        public string singleflag;
        /// <summary>
        /// 委託類型
        /// </summary>
        public string otype;
        /// <summary>
        /// 委託條件
        /// </summary>
        public string fir;
        /// <summary>
        /// 沖銷別
        /// </summary>
        public string offset;
        /// <summary>
        /// 商品檔別
        /// </summary>
        public string commo;
        /// <summary>
        /// 買賣別
        /// </summary>
        public string bs;
        /// <summary>
        /// 委託價格
        /// </summary>
        public string price;
        /// <summary>
        /// 成交價格
        /// </summary>
        public string dprice;
        /// <summary>
        /// 委託數量
        /// </summary>
        public string oqty;
        /// <summary>
        /// 送出數量
        /// </summary>
        public string sqty;
        /// <summary>
        /// 刪改數量
        /// </summary>
        public string cqty;
        /// <summary>
        /// 成交數量
        /// </summary>
        public string dqty;
        /// <summary>
        /// 商品檔1
        /// </summary>
        public string commcode1;
        /// <summary>
        /// 契約月份1
        /// </summary>
        public string comym1;
        /// <summary>
        /// 履約價格1
        /// </summary>
        public string stkprice1;
        /// <summary>
        /// CALL/PUT
        /// </summary>
        public string callput1;
        /// <summary>
        /// 買賣別
        /// </summary>
        public string bs1;
        /// <summary>
        /// 成交價格
        /// </summary>
        public string dprice1;
        /// <summary>
        /// 成交數量
        /// </summary>
        public string dqty1;
        /// <summary>
        /// 商品檔2
        /// </summary>
        public string commcode2;
        /// <summary>
        /// 契約月份2
        /// </summary>
        public string comym2;
        /// <summary>
        /// 履約價格2
        /// </summary>
        public string stkprice2;
        /// <summary>
        /// CALL/PUT
        /// </summary>
        public string callput2;
        /// <summary>
        /// 買賣別
        /// </summary>
        public string bs2;
        /// <summary>
        /// 成交價格
        /// </summary>
        public string dprice2;
        /// <summary>
        /// 成交數量
        /// </summary>
        public string dqty2;
        /// <summary>
        /// 狀態
        /// </summary>
        public string status;
        /// <summary>
        /// 營業員
        /// </summary>
        public string broker;
        /// <summary>
        /// 委託來源:DPS為客戶,一般為業務   
        /// </summary>
        public string orign;
        /// <summary>
        /// 訊息類型
        /// </summary>
        public string etype;
        /// <summary>
        /// 訊息內容
        /// </summary>
        public string emsg;
        /// <summary>
        /// 建立日期
        /// </summary>
        public string creatdate;
        #endregion

    }

    /// <summary>
    /// The stock counterpart of F_QTOrder, with a single stock code instead of legs. Its order
    /// price is oprice where F_QTOrder uses price, so mapping between the two cannot go by equal
    /// field names. All values are strings and default to null.
    /// </summary>
    [Serializable]
    public struct S_QTOrder
    {
        #region Con's Member
        /// <summary>
        /// 交易日
        /// </summary>
        public string tdate;
        /// <summary>
        /// 委託書號
        /// </summary>
        public string seqno;
        /// <summary>
        /// 委託時間
        /// </summary>
        public string otime;
        /// <summary>
        /// 交易所委託書號
        /// </summary>
        public string desq;
        /// <summary>
        /// 回應時間
        /// </summary>
        public string rtime;
        /// <summary>
        /// 送出時間
        /// </summary>
        public string ktime;
        /// <summary>
        /// 刪改回報時間
        /// </summary>
        public string cqtime;
        /// <summary>
        /// 狀態時間
        /// </summary>
        public string dtime;
        /// <summary>
        /// 分公司號
        /// </summary>
        public string bhno;
        /// <summary>
        /// 客戶代號
        /// </summary>
        public string cseq;
        /// <summary>
        /// 下單類型
        /// </summary>
        public string btype;
        /// <summary>
        /// 商品市場
        /// </summary>
        public string mtype;
        /// <summary>
        /// 委託類型
        /// </summary>
        public string otype;
        /// <summary>
        /// 交易種類
        /// </summary>
        public string ecode;
        /// <summary>
        /// 股票代號
        /// </summary>
        public string stock;
        /// <summary>
        /// 買賣別
        /// </summary>
        public string bs;
        /// <summary>
        /// 委託數量
        /// </summary>
        public string oqty;
        /// <summary>
        /// 送出數量
        /// </summary>
        public string sqty;
        /// <summary>
        /// 刪改數量
        /// </summary>
        public string cqty;
        /// <summary>
        /// 成交數量
        /// </summary>
        public string dqty;
        /// <summary>
        /// 委託價格
        /// </summary>
        public string oprice;
        /// <summary>
        /// 成交價格
        /// </summary>
        public string dprice;
        /// <summary>
        /// 狀態
        /// </summary>
        public string status;
        /// <summary>
        /// 營業員
        /// </summary>
        public string broker;
        /// <summary>
        /// 委託來源:DPS為客戶,一般為業務   
        /// </summary>
        public string orign;
        /// <summary>
        /// dtrade
        /// </summary>
        public string dtrade;
        /// <summary>
        /// 訊息類型
        /// </summary>
        public string etype;
        /// <summary>
        /// 訊息內容
        /// </summary>
        public string emsg;
        /// <summary>
        /// 建立日期
        /// </summary>
        public string creatdate;
        #endregion
    }

    /// <summary>
    /// The counts are decimal and start at 0 in a default instance. Nothing here ties Total to
    /// Pending, Sending, Cancel and Fail. Any such relation holds only if the code filling the
    /// record keeps it.
    /// </summary>
    [Serializable]
    public struct F_QPreOrder
    {
        /// <summary>
        /// 分公司號
        /// </summary>
        public string BranchCode;

        /// <summary>
        /// 分公司名稱
        /// </summary>
        public string BranchName;

        /// <summary>
        /// 預約單總筆數
        /// </summary>
        public decimal Total;

        /// <summary>
        /// 未送出委託筆數
        /// </summary>
        public decimal Pending;

        /// <summary>
        /// 已送出委託筆數
        /// </summary>
        public decimal Sending;

        /// <summary>
        /// 取消查詢筆數
        /// </summary>
        public decimal Cancel;

        /// <summary>
        /// 失敗查詢筆數
        /// </summary>
        public decimal Fail;

    }

    /// <summary>
    /// Same layout as F_QPreOrder but a distinct type. Values cannot be assigned across and must be
    /// copied field by field.
    /// </summary>
    [Serializable]
    public struct S_QPreOrder
    {
        /// <summary>
        /// 分公司號
        /// </summary>
        public string BranchCode;

        /// <summary>
        /// 分公司名稱
        /// </summary>
        public string BranchName;

        /// <summary>
        /// 預約單總筆數
        /// </summary>
        public decimal Total;

        /// <summary>
        /// 未送出委託筆數
        /// </summary>
        public decimal Pending;

        /// <summary>
        /// 已送出委託筆數
        /// </summary>
        public decimal Sending;

        /// <summary>
        /// 取消查詢筆數
        /// </summary>
        public decimal Cancel;

        /// <summary>
        /// 失敗查詢筆數
        /// </summary>
        public decimal Fail;

    }

    /// <summary>
    /// Every field is text, prices and quantities included. EPrice, Price and the Qty fields need
    /// parsing before comparison or arithmetic, because string order differs from numeric order
    /// ("10" sorts before "9").
    /// </summary>
    [Serializable]
    public struct F_QPreOrderDetail
    {
        /// <summary>
        /// 預約單日期
        /// </summary>
        public string OrdDate;

        /// <summary>
        /// 預約單時間
        /// </summary>
        public string OrdTime;

        /// <summary>
        /// 委託書號
        /// </summary>
        public string Netno;

        /// <summary>
        /// 營業員
        /// </summary>
        public string Dseq;

        /// <summary>
        /// 客戶代號
        /// </summary>
        public string Cseq;

        /// <summary>
        /// 客戶姓名
        /// </summary>
        public string CName;

        /// <summary>
        /// 買賣別
        /// </summary>
        public string BSType;

        /// <summary>
        /// 現貨
        /// </summary>
        public string FO;

        /// <summary>
        /// 商品代號
        /// </summary>
        public string Comm;

        /// <summary>
        /// 商品契約年月
        /// </summary>
        public string CommYM;

        /// <summary>
        /// 現價
        /// </summary>
        public string EPrice;

        /// <summary>
        /// 觸價型態
        /// </summary>
        public string CPType;

        /// <summary>
        /// 委託類型
        /// </summary>
        public string OrdType;

        /// <summary>
        /// 委託價格
        /// </summary>
        public string Price;

        /// <summary>
        /// 有效類型
        /// </summary>
        public string Fir;

        /// <summary>
        /// 委託條件
        /// </summary>
        public string RD;

        /// <summary>
        /// 來源別
        /// </summary>
        public string SrcType;

        /// <summary>
        /// 來源別說明
        /// </summary>        
        public string Options;

        /// <summary>
        /// 委託口數
        /// </summary>        
        public string OrdQty;

        /// <summary>
        /// 新增口數
        /// </summary>
        public string AddQty;

        /// <summary>
        /// 刪改口數
        /// </summary>
        public string DelQty;

        /// <summary>
        /// 成交口數
        /// </summary>
        public string DealQty;

        /// <summary>
        /// 審核代號
        /// </summary>
        public string ApCode;

        /// <summary>
        /// 審核描述
        /// </summary>
        public string ApDes;
    }

    /// <summary>
    /// Also all text. It carries both OrdPrice and Price, and which one a given record fills is set
    /// where the record is built.
    /// </summary>
    [Serializable]
    public struct S_QPreOrderDetail
    {
        /// <summary>
        /// 預約單日期
        /// </summary>
        public string OrdDate;

        /// <summary>
        /// 預約單時間
        /// </summary>
        public string OrdTime;

        /// <summary>
        /// 委託書號
        /// </summary>
        public string Netno;

        /// <summary>
        /// 營業員
        /// </summary>
        public string Dseq;

        /// <summary>
        /// 客戶代號
        /// </summary>
        public string Cseq;

        /// <summary>
        /// 客戶姓名
        /// </summary>
        public string CName;

        /// <summary>
        /// 股票代號
        /// </summary>
        public string Stock;

        /// <summary>
        /// 股票姓名
        /// </summary>
        public string SName;

        /// <summary>
        /// 股票市場別
        /// </summary>
        public string Market;

        /// <summary>
        /// 交易市場別
        /// </summary>
        public string MType;

        /// <summary>
        /// 委託價格
        /// </summary>
        public string OrdPrice;

        /// <summary>
        /// 委託數量
        /// </summary>
        public string OrdQty;

        /// <summary>
        /// 刪改數量
        /// </summary>
        public string DelQty;

        /// <summary>
        /// 委託價格
        /// </summary>
        public string Price;

        /// <summary>
        /// 成交數量
        /// </summary>
        public string DealQty;

        /// <summary>
        /// 審核代號
        /// </summary>
        public string ApCode;

        /// <summary>
        /// 審核描述
        /// </summary>
        public string ApDes;

        /// <summary>
        /// 下單來源別
        /// </summary>
        public string SrcType;

        /// <summary>
        /// 來源別說明
        /// </summary>
        public string SrcName;

    }


    #endregion

    #region MAPST
    /// <summary>
    /// price, oprice, qty and preprice are decimal, so an unset one reads as 0. The dates are
    /// strings, so an unset date reads as null. Check each kind by its own rule.
    /// </summary>
    [Serializable]
    public struct S_QMAPST
    {
        /// <summary>
        /// 股票代號
        /// </summary>
        public string stock;
        /// <summary>
        /// 股票簡稱
        /// </summary>
        public string sname;
        /// <summary>
        /// 股票市場
        /// </summary>
        public string market;
        /// <summary>
        /// 股票價格
        /// </summary>
        public decimal price;
        /// <summary>
        /// 建議價格
        /// </summary>
        public decimal oprice;
        /// <summary>
        /// 股票數量
        /// </summary>
        public decimal qty;
        /// <summary>
        /// 受理日期
        /// </summary>
        public string adate;
        /// <summary>
        /// 初審日期
        /// </summary>
        public string e3date;
        /// <summary>
        /// 復審日期1
        /// </summary>
        public string e4date;
        /// <summary>
        /// 復審日期2
        /// </summary>
        public string e5date;
        /// <summary>
        /// 復核日期
        /// </summary>
        public string e13date;
        /// <summary>
        /// 作廢日期
        /// </summary>
        public string cdate;
        /// <summary>
        /// 前次建議價格
        /// </summary>
        public decimal preprice;
        /// <summary>
        /// 審查代號	
        /// </summary>
        public string apcode;
        /// <summary>
        /// 審核描述
        /// </summary>
        public string ewmsg;
        /// <summary>
        /// 目前受理代號
        /// </summary>
        public string aflag;
    }
    /// <summary>
    /// Uses the same date fields as S_QMAPST, with the same null default. cprice and isuqty are
    /// decimal and read 0 when unset.
    /// </summary>
    [Serializable]
    public struct S_QMSTAN
    {
        /// <summary>
        /// 股票代號
        /// </summary>
        public string stock;
        /// <summary>
        /// 股票簡稱
        /// </summary>
        public string sname;
        /// <summary>
        /// 股票市場
        /// </summary>
        public string market;
        /// <summary>
        /// 股票國別
        /// </summary>
        public string country;
        /// <summary>
        /// 建議價格
        /// </summary>
        public decimal price;
        /// <summary>
        /// 成交價格
        /// </summary>
        public decimal cprice;
        /// <summary>
        /// 申請股數
        /// </summary>
        public decimal qty;
        /// <summary>
        /// 原始發行股數
        /// </summary>
        public decimal isuqty;
        /// <summary>
        /// 受理日期
        /// </summary>
        public string adate;
        /// <summary>
        /// 初審日期
        /// </summary>
        public string e3date;
        /// <summary>
        /// 復審日期1
        /// </summary>
        public string e4date;
        /// <summary>
        /// 復審日期2
        /// </summary>
        public string e5date;
        /// <summary>
        /// 復核日期
        /// </summary>
        public string e13date;
        /// <summary>
        /// 作廢日期
        /// </summary>
        public string cdate;
        /// <summary>
        /// 前次建議價格
        /// </summary>
        public decimal preprice;
        /// <summary>
        /// 個股狀態O.申請。Y.成交。R.刪除	
        /// </summary>
        public string astatus;
        /// <summary>
        /// 目前受理代號	
        /// </summary>
        public string aflag;
    }
    /// <summary>
    /// qty and price are decimal with 0 as the default. The remaining fields, dates and times
    /// included, are strings that default to null.
    /// </summary>
    [Serializable]
    public struct S_QMgmMAPST
    {
        /// <summary>
        /// 股票代號
        /// </summary>
        public string stock;
        /// <summary>
        /// 股票簡稱
        /// </summary>
        public string sname;
        /// <summary>
        /// 分公司代號
        /// </summary>
        public string BranchCode;
        /// <summary>
        /// 分公司名稱
        /// </summary>
        public string BranchName;
        /// <summary>
        /// 身分證號
        /// </summary>
        public string idno;
        /// <summary>
        /// 客戶代號
        /// </summary>
        public string cseq;
        /// <summary>
        /// 客戶姓名
        /// </summary>
        public string name;
        /// <summary>
        /// 營業員代號
        /// </summary>
        public string dseq;
        /// <summary>
        /// 股票數量
        /// </summary>
        public decimal qty;
        /// <summary>
        /// 建議價格
        /// </summary>
        public decimal price;
        /// <summary>
        /// 申請日期
        /// </summary>
        public string tdate;
        /// <summary>
        /// 申請時間
        /// </summary>
        public string crtime;
        /// <summary>
        /// 作業代號
        /// </summary>
        public string apcode;
        /// <summary>
        /// 委託網址
        /// </summary>
        public string crip;
        /// <summary>
        /// 營業員姓名
        /// </summary>
        public string salename;
    }
    #endregion
}
