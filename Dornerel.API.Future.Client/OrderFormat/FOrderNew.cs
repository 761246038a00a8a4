using System.Runtime.InteropServices;

namespace Dornerel.API.Future.Client.OrderFormat
{
    ///<summary>
    /// 新单委托讯息的栏位规则及栏位定义说明，ClassInterface属性ClassInterfaceType.None时不会产生自动产生的类别界面。
    /// </summary>
    [Guid("33BC7DE2-ED30-4DAA-83B9-9A4D16BC3CFE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FOrderNew : IFOrderNew
    {
        /// <summary>
        /// 银行代码
        /// </summary>
        public string bhno { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string cseq { get; set; }

        /// <summary>
        /// 保证金类别(F:原始, O:委托, M:维持, I:当冲)
        /// </summary>
        public string mtype { get; set; }

        /// <summary>
        /// 交易类别(0:期货, 1:选择权)
        /// </summary>
        public string sflag { get; set; }

        /// <summary>
        /// 商品代码
        /// </summary>
        public string commo { get; set; }

        /// <summary>
        /// 诚价参考价值类型,为少数商品需使用, 0:诚价, 16:聚价
        /// </summary>
        public string fir { get; set; }

        /// <summary>
        /// 成交后管理方式，0：持仓否，1：止损不转限价，余为现货交易，持仓是
        /// </summary>
        public string rtype { get; set; }

        /// <summary>
        /// 委托类型(0:市价, 1:限价, 2:停损)
        /// </summary>
        public string otype { get; set; }

        /// <summary>
        /// 多空别(L:多单, S:空单)
        /// </summary>
        public string bs { get; set; }

        /// <summary>
        /// 委托数量
        /// </summary>
        public int qty { get; set; }

        /// <summary>
        /// 委托价格
        /// </summary>
        public decimal price { [param: MarshalAs(UnmanagedType.Currency)] set; [return: MarshalAs(UnmanagedType.Currency)] get; }

    }
}
