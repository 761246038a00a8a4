/*
 * Maps a price to the size of one price step for a numbered price table, then walks a price up or
 * down by a given number of such steps. GetSymbolPrice calls GetSymbolTick once per step with the
 * price reached so far, so a walk that crosses a band edge switches to the new band's step on the
 * way. At each exact band edge the direction picks the step: moving up uses the wider step above
 * the edge, moving down the narrower one below it, so a walk that starts on the grid stays on it.
 */
namespace Dornerel.SDK.Utility
{
    public class TickHelper
    {
        /// <summary>
        /// Direction of a move; at an exact band edge it decides which of the two neighbouring step
        /// sizes GetSymbolTick returns.
        /// </summary>
        public enum Side
        {
            Increase,
            Decrease
        }
        #region 固定檔位訂價邏輯
        /// <summary>
        /// 固定檔位訂價邏輯
        /// </summary>
        /// <param name="SType">星期五-TXF~MXFL5</param>
        /// <param name="CPrice">現價</param>
        public static decimal GetSymbolTick(string SType, decimal CPrice, Side Side)
        {
            // Stays 0 for any SType not matched below, so GetSymbolPrice then returns the price
            // unchanged however many steps are asked for.
            decimal CTick = 0;
            switch (SType)
            {
                case "1"://台指選擇權(TXO1~12), 五日台指選擇權(FITX1~12), 小型台指選擇權(MXO1~12)
                case "2"://臺股期貨(TXF),微型台指期貨(XIT),小型臺指期貨(MXF)
                // Types "1", "2" and "3" share one table: 0.01 below 10, 0.05 below 50, 0.1 below
                // 100, 0.5 below 500, 1 below 1000, then 5.
                case "3":
                    #region 1
                    if (CPrice < 10)
                    {
                        CTick = 0.01m;
                    }
                    else if (CPrice == 10)
                    {
                        // At exactly 10, Increase gives 0.05 (10 → 10.05) and Decrease gives 0.01
                        // (10 → 9.99), so each move lands on the grid of the band it enters; the
                        // other edges below follow the same pattern.
                        CTick = Side == Side.Increase ? 0.05m : 0.01m;
                    }
                    else if (CPrice > 10 && CPrice < 50)
                    {
                        CTick = 0.05m;
                    }
                    else if (CPrice == 50)
                    {
                        CTick = Side == Side.Increase ? 0.1m : 0.05m;
                    }
                    else if (CPrice > 50 && CPrice < 100)
                    {
                        CTick = 0.1m;
                    }
                    else if (CPrice == 100)
                    {
                        CTick = Side == Side.Increase ? 0.5m : 0.1m;
                    }
                    else if (CPrice > 100 && CPrice < 500)
                    {
                        CTick = 0.5m;
                    }
                    else if (CPrice == 500)
                    {
                        CTick = Side == Side.Increase ? 1m : 0.5m;
                    }
                    else if (CPrice > 500 && CPrice < 1000)
                    {
                        CTick = 1m;
                    }
                    else if (CPrice == 1000)
                    {
                        CTick = Side == Side.Increase ? 5 : 1;
                    }
                    else
                    {
                        CTick = 5m;
                    }
                    #endregion
                    break;
                case "4"://四大天王:股票六碼期權:TYO1~12 台幣匯率選擇權：TEO1~12
                    #region 2
                    // Two bands only: 0.01 up to 50, 0.05 from 50 on.
                    if (CPrice < 50)
                    {
                        CTick = 0.01m;
                    }
                    else if (CPrice == 50)
                    {
                        CTick = Side == Side.Increase ? 0.05m : 0.01m;
                    }
                    else
                    {
                        CTick = 0.05m;
                    }
                    #endregion
                    break;
                case "5"://四大天王:三大期貨指數期權: TXO1~12 TGO1~12 EFO1~12
                    #region 3
                    // The step jumps from 0.05 straight to 1 at 150, e.g. 150 with Increase gives
                    // 151, with Decrease 149.95.
                    if (CPrice < 150)
                    {
                        CTick = 0.05m;
                    }
                    else if (CPrice == 150)
                    {
                        CTick = Side == Side.Increase ? 1m : 0.05m;
                    }
                    else if (CPrice > 150 && CPrice < 1000)
                    {
                        CTick = 1m;
                    }
                    else if (CPrice == 1000)
                    {
                        CTick = Side == Side.Increase ? 5 : 1;
                    }
                    else
                    {
                        CTick = 5m;
                    }
                    #endregion
                    break;
                case "6"://股票選擇權：SDO1~12
                    #region 4
                    // A finer ladder than the first table, with edges at 5, 10, 50, 100 and 500
                    // and steps 0.01, 0.05, 0.1, 0.5, 1 and 5.
                    if (CPrice < 5)
                    {
                        CTick = 0.01m;
                    }
                    else if (CPrice == 5)
                    {
                        CTick = Side == Side.Increase ? 0.05m : 0.01m;
                    }
                    else if (CPrice > 5 && CPrice < 10)
                    {
                        CTick = 0.05m;
                    }
                    else if (CPrice == 10)
                    {
                        CTick = Side == Side.Increase ? 0.1m : 0.05m;
                    }
                    else if (CPrice > 10 && CPrice < 50)
                    {
                        CTick = 0.1m;
                    }
                    else if (CPrice == 50)
                    {
                        CTick = Side == Side.Increase ? 0.5m : 0.1m;
                    }
                    else if (CPrice > 50 && CPrice < 100)
                    {
                        CTick = 0.5m;
                    }
                    else if (CPrice == 100)
                    {
                        CTick = Side == Side.Increase ? 1m : 0.5m;
                    }
                    else if (CPrice > 100 && CPrice < 500)
                    {
                        CTick = 1m;
                    }
                    else if (CPrice == 500)
                    {
                        CTick = Side == Side.Increase ? 5 : 1;
                    }
                    else
                    {
                        CTick = 5m;
                    }
                    #endregion
                    break;
            }
            // A price between grid points is not snapped; e.g. type "1" at 10.02 returns 0.05, and
            // one step up gives 10.07.
            return CTick;
        }
        #endregion

        #region 依訂價邏輯向上/向下取格價
        /// <summary>
        /// 依訂價邏輯向上/向下取格價
        /// </summary>
        /// <param name="SType"></param>
        /// <param name="CPrice"></param>
        /// <param name="Side"></param>
        /// <param name="TickRange">幾檔</param>
        /// <returns></returns>
        public static decimal GetSymbolPrice(string SType, decimal CPrice, Side Side, int TickRange)
        {
            // Each step re-reads the step size at the current price. Example, type "1" from 99.9
            // up 2 steps: 99.9 takes 0.1 to reach 100.0, then 100 with Increase takes 0.5 to reach
            // 100.5; going down 2 from 100.5 gives 100.0 and then 99.9. A TickRange of zero or
            // less leaves the price as given.
            switch (Side)
            {
                case Side.Increase://向上
                    for (int i = 0; i < TickRange; i++)
                        CPrice += GetSymbolTick(SType, CPrice, Side);
                    break;
                case Side.Decrease://向下
                    // No floor is applied: type "1" from 0.01 down 2 steps gives -0.01.
                    for (int i = 0; i < TickRange; i++)
                        CPrice -= GetSymbolTick(SType, CPrice, Side);
                    break;
            }
            return CPrice;
        }
        #endregion
    }
}
