using System.Runtime.InteropServices;

namespace Dornerel.API.Future.Client.OrderFormat
{
    ///<summary>
    /// 删单委托讯息的栏位规则及栏位定义说明，ClassInterface属性ClassInterfaceType.None时不会产生自动产生的类别界面。
    /// </summary>
    [Guid("97F067BF-F604-41B8-A5AD-436A20093FEC")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FOrderDelete : IFOrderDelete
    {
        /// <summary>
        /// 交易日期
        /// </summary>
        public string tdate { get; set; }

        /// <summary>
        /// 连线代码(此值为固定)
        /// </summary>
        public string netno { set; get; }

        /// <summary>
        /// 交易单号
        /// </summary>
        public string dseq { set; get; }

        /// <summary>
        /// 银行代码
        /// </summary>
        public string bhno { set; get; }

        /// <summary>
        /// 账号
        /// </summary>
        public string cseq { set; get; }

        /// <summary>
        /// 保证金类别(F:原始, O:委托, M:维持, I:当冲)
        /// </summary>
        public string mtype { set; get; }

        /// <summary>
        /// 交易类别(0:期货, 1:选择权)
        /// </summary>
        public string sflag { set; get; }

        /// <summary>
        /// 商品代码
        /// </summary>
        public string commo { set; get; }

        /// <summary>
        /// 诚价参考价值类型,为少数商品需使用, 0:诚价, 16:聚价
        /// </summary>
        public string fir { set; get; }

        /// <summary>
        /// 成交后管理方式，0：持仓否，1：止损不转限价，余为现货交易，持仓是
        /// </summary>
        public string rtype { set; get; }

        /// <summary>
        /// 委托类型(0:市价, 1:限价, 2:停损)
        /// </summary>
        public string otype { set; get; }

        /// <summary>
        /// 多空别(L:多单, S:空单)
        /// </summary>
        public string bs { set; get; }

        /// <summary>
        /// 委托的剩余数量
        /// </summary>
        public int qty { get; set; }

        /// <summary>
        /// 委托价格
        /// </summary>
        public decimal price { set; get; }
    }
}
