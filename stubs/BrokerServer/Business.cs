// Stand-in for the broker back end: what the order and report servers do once logged in.
using System;
using System.Collections.Generic;

namespace BrokerServer
{
    public partial class Session
    {
        private void OnSubscribed()
        {
        }

        private void HandleBusiness(string strType, Dictionary<uint, string> dic)
        {
            Send("|35=9|58=不支援的電文: " + strType);
        }
    }
}
