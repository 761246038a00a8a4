using System.Runtime.InteropServices;

namespace Dornerel.API.Future.Client
{
    /// <summary>
    /// COM event interface of ucClient ([ComSourceInterfaces]): one method per event, each with
    /// the code and the message. The fixed Guid and DispIds are the COM identity of the events.
    /// </summary>
    [Guid("7F0FD4D4-3E58-446D-A341-CAB18FF8506F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public interface IClientEvents
    {
        [DispId(1)]
        void OnFGeneralReport(string strCode, string strMsg);

        [DispId(2)]
        void OnFErrorReport(string strCode, string strMsg);

        [DispId(3)]
        void OnFOrderReport(string strCode, string strMsg);

        [DispId(4)]
        void OnFBulletinReport(string strCode, string strMsg);

        [DispId(5)]
        void OnFFGeneralReport(string strCode, string strMsg);

        [DispId(6)]
        void OnFFErrorReport(string strCode, string strMsg);

        [DispId(7)]
        void OnFFOrderReport(string strCode, string strMsg);

        [DispId(8)]
        void OnFFBulletinReport(string strCode, string strMsg);
    }
}
