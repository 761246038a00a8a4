using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace Dornerel.API.Future.Client.OrderFormat
{
    ///<summary>
    /// 改量委托讯息的栏位规则及栏位定义说明，ClassInterface属性ClassInterfaceType.None时不会产生自动产生的类别界面。
    /// </summary>
    [Guid("4F2A3E6B-272B-4CFA-B5B0-ACC4FB7B2AFE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FOrderChangeQty : FOrderChangePrice, IFOrderChangePrice
    {
    }
}
