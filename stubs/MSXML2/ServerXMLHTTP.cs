// Stand-in for the MSXML2 COM component (ServerXMLHTTP), which these machines cannot have.
// Only the members AjaxQueryHelper calls; the request is sent for real with HttpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MSXML2
{
    public interface ServerXMLHTTP
    {
        void open(string method, string url, bool async, string user, string password);
        void setRequestHeader(string name, string value);
        void setTimeouts(int resolveTimeout, int connectTimeout, int sendTimeout, int receiveTimeout);
        void send(object body);
        int readyState { get; }
        string responseText { get; }
    }

    public class ServerXMLHTTPClass : ServerXMLHTTP
    {
        private string m_strMethod;
        private string m_strUrl;
        private NetworkCredential m_Credential;
        private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        private int m_nConnectTimeout = 60000;
        private int m_nReceiveTimeout = 60000;
        private int m_nReadyState = 0;
        private string m_strResponseText = "";

        public void open(string method, string url, bool async, string user, string password)
        {
            // MSXML supports an async open; this stub throws instead.
            if (async) throw new NotSupportedException("async open is not supported");
            m_strMethod = method;
            m_strUrl = url;
            m_Credential = user == null ? null : new NetworkCredential(user, password);
            m_Headers.Clear();
            m_nReadyState = 1;
        }

        public void setRequestHeader(string name, string value)
        {
            if (m_nReadyState != 1) throw new InvalidOperationException("open must be called first");
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void setTimeouts(int resolveTimeout, int connectTimeout, int sendTimeout, int receiveTimeout)
        {
            // The resolve, connect and send timeouts are summed into the one request timeout,
            // where MSXML applies each to its own phase.
            m_nConnectTimeout = resolveTimeout + connectTimeout + sendTimeout;
            m_nReceiveTimeout = receiveTimeout;
        }

        public void send(object body)
        {
            if (m_nReadyState != 1) throw new InvalidOperationException("open must be called first");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_strUrl);
            request.Method = m_strMethod;
            request.Timeout = m_nConnectTimeout;
            request.ReadWriteTimeout = m_nReceiveTimeout;
            if (m_Credential != null) request.Credentials = m_Credential;
            foreach (KeyValuePair<string, string> header in m_Headers)
            {
                // Only Content-Type is set through its property; HttpWebRequest throws for other
                // restricted headers such as User-Agent or Accept, which MSXML lets
                // setRequestHeader set.
                if (String.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = header.Value;
                else request.Headers[header.Key] = header.Value;
            }
            if (body != null)
            {
                byte[] data = body as byte[] ?? Encoding.UTF8.GetBytes(body.ToString());
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            {
                Encoding encoding = Encoding.UTF8;
                try { if (!String.IsNullOrEmpty(response.CharacterSet)) encoding = Encoding.GetEncoding(response.CharacterSet); } catch (ArgumentException) { }
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding)) m_strResponseText = reader.ReadToEnd();
            }
            m_nReadyState = 4;
        }

        public int readyState { get { return m_nReadyState; } }

        public string responseText { get { return m_strResponseText; } }
    }
}
