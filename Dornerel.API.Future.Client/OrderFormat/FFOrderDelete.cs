using System;
using System.Runtime.InteropServices;

namespace Dornerel.API.Future.Client.OrderFormat
{
    ///<summary>
    ///FFOrderDelete 的摘要说明
    ///</summary> 
    [Guid("6A0ACDF4-AA79-4C7F-BA77-9233BCFFCDD3")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FFOrderDelete : IFFOrderDelete
    {
        ///<summary>
        ///交易日期
        ///</summary>
        public System.String tdate { get; set; }
        ///<summary>
        ///交易单号
        ///</summary>
        public System.String dseq { get; set; }
        ///<summary>
        ///银行代码
        ///</summary>
        public System.String bhno { get; set; }
        ///<summary>
        ///账号
        ///</summary>
        public System.String cseq { get; set; }
        ///<summary>
        ///交易所(ES, EU, PP, EC)
        ///</summary>
        public System.String exchange { get; set; }
        ///<summary>
        ///单式委托:0, 复式委托L:1, 复式委托S:2
        ///</summary>
        public System.String sflag { get; set; }
        ///<summary>
        ///L:买, S:卖
        ///</summary>
        public System.String bs1 { set; get; }
        ///<summary>
        ///复式委托的交易类别
        ///1:期货/选择权, 2:期货/期货(不同产品), 3:期货/期货(相同产品), 4:选择权/选择权(不同产品),
        ///5:选择权/选择权, 6:选择权/期货(不同产品), 7:选择权/选择权(相同产品)
        ///</summary>
        public System.String commtype1 { set; get; }
        ///<summary>
        ///商品代码
        ///</summary>
        public System.String commo1 { set; get; }
        ///<summary>
        ///年月
        ///</summary>
        public System.String commym1 { set; get; }
        ///<summary>
        ///选择权履约价格
        ///</summary>
        public decimal stkPrice1 { set; get; }
        ///<summary>
        ///买权/卖权
        ///</summary>
        public System.String cp1 { set; get; }
        ///<summary>
        ///L:买, S:卖
        ///</summary>
        public System.String bs2 { set; get; }
        ///<summary>
        ///复式委托的交易类别
        ///1:期货/选择权, 2:期货/期货(不同产品), 3:期货/期货(相同产品), 4:选择权/选择权(不同产品),
        ///5:选择权/选择权, 6:选择权/期货(不同产品), 7:选择权/选择权(相同产品)
        ///</summary>
        public System.String commtype2 { set; get; }
        ///<summary>
        ///商品代码
        ///</summary>
        public System.String commo2 { set; get; }
        ///<summary>
        ///年月
        ///</summary>
        public System.String commym2 { set; get; }
        ///<summary>
        ///选择权履约价格
        ///</summary>
        public decimal stkPrice2 { set; get; }
        ///<summary>
        ///买权/卖权
        ///</summary>
        public System.String cp2 { set; get; }
        ///<summary>
        ///委托类型(0:市价, 1:限价, 2:停损)
        ///</summary>
        public System.String otype { set; get; }
        ///<summary>
        ///委托价格
        ///</summary>
        public decimal price { set; get; }
        /// <summary>
        /// Price as a fraction over price_denominator. COM access goes through IFFOrderDelete.
        /// </summary>
        public decimal price_numerator { get; set; }
        /// <summary>
        /// Denominator that goes with price_numerator.
        /// </summary>
        public Int32 price_denominator { get; set; }
        ///<summary>
        ///触发价格
        ///</summary>
        public decimal stopPrice { set; get; }
        /// <summary>
        /// Trigger price as a fraction over stopPrice_denominator.
        /// </summary>
        public decimal stopPrice_numerator { get; set; }
        /// <summary>
        /// Denominator that goes with stopPrice_numerator.
        /// </summary>
        public Int32 stopPrice_denominator { get; set; }
        ///<summary>
        ///委托的剩余数量
        ///</summary>
        public Int32 oqty { set; get; }
        ///<summary>
        ///日期档别, IOC, FOK, ROD
        ///</summary>
        public System.String dtFlag { set; get; }
        ///<summary>
        ///成交后的在市选项(N:持仓否, Y:持仓是, U:止损不转限价, T:止损转限价)
        ///</summary>
        public System.String rtype { set; get; }
        /// <summary>
        /// Implements idno from IFFOrderDelete. It has no doc comment.
        /// </summary>
        public System.String idno { set; get; }
    }
}
