using System.Runtime.InteropServices;

namespace Dornerel.API.Future.Client.OrderFormat
{
    /// <summary>
    /// COM contract for a domestic price change. It uses one leg with commo and bs, and mtype and
    /// fir have no counterpart on the foreign side. The GUID is fixed for COM binding.
    /// </summary>
    [Guid("BA35D0AE-3E7E-4874-9036-591C4EDC1EE9")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public interface IFOrderChangePrice
    {
        ///<summary>
        ///交易日期
        ///</summary>
        string tdate { get; set; }

        ///<summary>
        ///连线代码(此值为固定)
        ///</summary>
        string netno { set; get; }

        ///<summary>
        ///交易单号
        ///</summary>
        string dseq { set; get; }

        ///<summary>
        ///银行代码
        ///</summary>
        string bhno { set; get; }

        ///<summary>
        ///账号
        ///</summary>
        string cseq { set; get; }

        ///<summary>
        ///保证金类别(F:原始, O:委托, M:维持, I:当冲)
        ///</summary>
        string mtype { set; get; }

        ///<summary>
        ///交易类别(0:期货, 1:选择权)
        ///</summary>
        string sflag { set; get; }

        ///<summary>
        ///商品代码
        ///</summary>
        string commo { set; get; }

        ///<summary>
        ///诚价参考价值类型,为少数商品需使用, 0:诚价, 16:聚价
        ///</summary>
        string fir { set; get; }

        ///<summary>
        ///成交后管理方式，0：持仓否，1：止损不转限价，余为现货交易，持仓是
        ///</summary>
        string rtype { set; get; }

        ///<summary>
        ///委托类型(0:市价, 1:限价, 2:停损)
        ///</summary>
        string otype { set; get; }

        ///<summary>
        ///多空别(L:多单, S:空单)
        ///</summary>
        string bs { set; get; }

        ///<summary>
        ///委托的剩余数量
        ///</summary>
        int qty { get; set; }

        ///<summary>
        ///委托价格
        ///</summary>
        decimal price { [param: MarshalAs(UnmanagedType.Currency)] set; [return: MarshalAs(UnmanagedType.Currency)] get; }

    }
}
