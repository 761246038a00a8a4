using System;
using System.Runtime.InteropServices;

namespace Dornerel.API.Future.Client.OrderFormat
{
    /// <summary>
    /// COM contract for a foreign quantity-change order. Unlike the price change, it also carries
    /// tdate, qty and idno. oqty is the remaining quantity and qty is the order quantity.
    /// </summary>
    [Guid("33F6E951-14EC-45E2-8A9B-76FA51EA4691")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public interface IFFOrderChangeQty
    {
        ///<summary>
        ///交易日期
        ///</summary>
        System.String tdate { get; set; }
        ///<summary>
        ///交易单号
        ///</summary>
        System.String dseq { get; set; }
        ///<summary>
        ///银行代码
        ///</summary>
        System.String bhno { get; set; }
        ///<summary>
        ///账号
        ///</summary>
        System.String cseq { get; set; }
        ///<summary>
        ///交易所(ES, EU, PP, EC)
        ///</summary>
        System.String exchange { get; set; }
        ///<summary>
        ///单式委托:0, 复式委托L:1, 复式委托S:2
        ///</summary>
        System.String sflag { get; set; }
        ///<summary>
        ///L:买, S:卖
        ///</summary>
        System.String bs1 { set; get; }
        ///<summary>
        ///复式委托的交易类别
        ///1:期货/选择权, 2:期货/期货(不同产品), 3:期货/期货(相同产品), 4:选择权/选择权(不同产品),
        ///5:选择权/选择权, 6:选择权/期货(不同产品), 7:选择权/选择权(相同产品)
        ///</summary>
        System.String commtype1 { set; get; }
        ///<summary>
        ///商品代码
        ///</summary>
        System.String commo1 { set; get; }
        ///<summary>
        ///年月
        ///</summary>
        System.String commym1 { set; get; }
        ///<summary>
        ///选择权履约价格
        ///</summary>
        decimal stkPrice1 { [param: MarshalAs(UnmanagedType.Currency)] set; [return: MarshalAs(UnmanagedType.Currency)] get; }
        ///<summary>
        ///买权/卖权
        ///</summary>
        System.String cp1 { set; get; }
        ///<summary>
        ///L:买, S:卖
        ///</summary>
        System.String bs2 { set; get; }
        ///<summary>
        ///复式委托的交易类别
        ///1:期货/选择权, 2:期货/期货(不同产品), 3:期货/期货(相同产品), 4:选择权/选择权(不同产品),
        ///5:选择权/选择权, 6:选择权/期货(不同产品), 7:选择权/选择权(相同产品)
        ///</summary>
        System.String commtype2 { set; get; }
        ///<summary>
        ///商品代码
        ///</summary>
        System.String commo2 { set; get; }
        ///<summary>
        ///年月
        ///</summary>
        System.String commym2 { set; get; }
        ///<summary>
        ///选择权履约价格
        ///</summary>
        decimal stkPrice2 { [param: MarshalAs(UnmanagedType.Currency)] set; [return: MarshalAs(UnmanagedType.Currency)] get; }
        ///<summary>
        ///买权/卖权
        ///</summary>
        System.String cp2 { set; get; }
        ///<summary>
        ///委托类型(0:市价, 1:限价, 2:停损)
        ///</summary>
        System.String otype { set; get; }
        ///<summary>
        ///委托价格
        ///</summary>
        decimal price { [param: MarshalAs(UnmanagedType.Currency)] set; [return: MarshalAs(UnmanagedType.Currency)] get; }
        /// <summary>
        /// Fractional form of the price, as numerator over price_denominator. For example, 1 over 4
        /// means 0.25.
        /// </summary>
        decimal price_numerator { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        /// <summary>
        /// Denominator that goes with price_numerator.
        /// </summary>
        Int32 price_denominator { get; set; }
        ///<summary>
        ///触发价格
        ///</summary>
        decimal stopPrice { [param: MarshalAs(UnmanagedType.Currency)] set; [return: MarshalAs(UnmanagedType.Currency)] get; }
        /// <summary>
        /// Fractional form of the trigger price, as numerator over stopPrice_denominator.
        /// </summary>
        decimal stopPrice_numerator { [return: MarshalAs(UnmanagedType.Currency)] get; [param: MarshalAs(UnmanagedType.Currency)] set; }
        /// <summary>
        /// Denominator that goes with stopPrice_numerator.
        /// </summary>
        Int32 stopPrice_denominator { get; set; }
        ///<summary>
        ///委托的剩余数量
        ///</summary>
        Int32 oqty { set; get; }
        ///<summary>
        ///日期档别, IOC, FOK, ROD
        ///</summary>
        System.String dtFlag { set; get; }
        ///<summary>
        ///成交后的在市选项(N:持仓否, Y:持仓是, U:止损不转限价, T:止损转限价)
        ///</summary>
        System.String rtype { set; get; }
        ///<summary>
        ///委托数量
        ///</summary>
        Int32 qty { set; get; }
        /// <summary>
        /// This field carries no doc comment. It adds idno to the record, and the price-change
        /// record does not have it.
        /// </summary>
        System.String idno { set; get; }
    }
}
