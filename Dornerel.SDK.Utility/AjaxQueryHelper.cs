/*
 * Sends a synchronous POST through MSXML2's ServerXMLHTTP and returns the response text, or an
 * empty string when the call fails or never completes. Failures set tErrorMessage and raise an
 * alert instead of throwing.
 */
using Dornerel.SDK.Logging;
using MSXML2;
using System;

namespace Dornerel.SDK.Utility
{
    public class AjaxQueryHelper
    {
        public String getXMLSyncResponse(String tUrl, String[] tHeader, String tXML, ref String tErrorMessage)
        {
            String lResult = String.Empty;

            try
            {
                ServerXMLHTTP xHTTP = new ServerXMLHTTPClass();

                xHTTP.open("POST", tUrl, false, null, null);

                foreach (String item in tHeader)
                {
                    // Each header is "name|value", e.g. "Content-Type|text/xml"; an entry without
                    // '|' throws inside the try and is reported as an error.
                    String[] str = item.Split('|');

                    xHTTP.setRequestHeader(str[0], str[1]);
                }

                // Resolve, connect, send and receive limits in ms: 10 s, 10 s, 15 s and 60 s.
                xHTTP.setTimeouts(10000, 10000, 15000, 60000);

                xHTTP.send(tXML);

                if (xHTTP.readyState == 4)
                {
                    lResult = xHTTP.responseText;
                }

                DornerelLogger.Logger.Info("透過 Ajax 查詢 " + tUrl + " 成功");
            }
            catch (Exception ex)
            {
                tErrorMessage = ex.Message;
                DornerelLogger.Alert("", ex.Message);
            }

            return lResult;
        }
    }
}
