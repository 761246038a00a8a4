// Stand-in for Active Directory, which these machines lack: a small LDAP v3 server (bind, search,
// unbind) on 127.0.0.1:389 (ADHelper.SetADIP's port) answering from a data file. Binds are accepted
// by DN or by account name, as AD does; search filters are evaluated over the data.
//   mono LdapServer.exe [directory.json] [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace LdapServer
{
    public class Directory
    {
        public string BaseDN { get; set; }
        public Account ServiceAccount { get; set; }
        public List<Entry> Users { get; set; }
    }

    public class Account
    {
        public string Name { get; set; }
        public string Password { get; set; }
    }

    public class Entry
    {
        public string DN { get; set; }
        public string Password { get; set; }
        public bool Locked { get; set; }
        public Dictionary<string, List<string>> Attributes { get; set; }

        public List<string> Values(string strName)
        {
            if (strName.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase)) return new List<string> { DN };
            return Attributes.Where(a => a.Key.Equals(strName, StringComparison.OrdinalIgnoreCase)).Select(a => a.Value).FirstOrDefault() ?? new List<string>();
        }
    }

    /// <summary>One BER element: its tag and contents.</summary>
    public class Ber
    {
        public byte Tag;
        public byte[] Value;

        public static Ber Read(Stream stream)
        {
            int nTag = stream.ReadByte();
            if (nTag < 0) return null;
            int nLength = stream.ReadByte();
            if ((nLength & 0x80) != 0)
            {
                int nBytes = nLength & 0x7f;
                nLength = 0;
                for (int i = 0; i < nBytes; i++) nLength = (nLength << 8) | stream.ReadByte();
            }
            byte[] byValue = new byte[nLength];
            for (int nRead = 0; nRead < nLength;)
            {
                int n = stream.Read(byValue, nRead, nLength - nRead);
                if (n <= 0) throw new EndOfStreamException();
                nRead += n;
            }
            return new Ber { Tag = (byte)nTag, Value = byValue };
        }

        public List<Ber> Children()
        {
            List<Ber> lst = new List<Ber>();
            using (MemoryStream ms = new MemoryStream(Value))
                for (Ber child; (child = Read(ms)) != null;) lst.Add(child);
            return lst;
        }

        public string Text { get { return Encoding.UTF8.GetString(Value); } }

        public int Int { get { return Value.Aggregate(0, (n, b) => (n << 8) | b); } }

        public static byte[] Tlv(byte nTag, params byte[][] parts)
        {
            byte[] byValue = parts.SelectMany(p => p).ToArray();
            List<byte> lst = new List<byte> { nTag };
            if (byValue.Length < 0x80) lst.Add((byte)byValue.Length);
            else lst.AddRange(new byte[] { 0x84, (byte)(byValue.Length >> 24), (byte)(byValue.Length >> 16), (byte)(byValue.Length >> 8), (byte)byValue.Length });
            lst.AddRange(byValue);
            return lst.ToArray();
        }

        public static byte[] Str(string s) { return Tlv(0x04, Encoding.UTF8.GetBytes(s)); }

        public static byte[] Num(byte nTag, int n)
        {
            List<byte> lst = new List<byte>();
            do { lst.Insert(0, (byte)(n & 0xff)); n >>= 8; } while (n > 0);
            if ((lst[0] & 0x80) != 0) lst.Insert(0, 0);
            return Tlv(nTag, lst.ToArray());
        }
    }

    public class Server
    {
        private const int Success = 0, OperationsError = 1, ProtocolError = 2, NoSuchObject = 32, InvalidCredentials = 49;
        private readonly Directory m_Directory;

        public Server(Directory directory)
        {
            m_Directory = directory;
        }

        public static void Main(string[] args)
        {
            string strFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "directory.json");
            int nPort = args.Length > 1 ? int.Parse(args[1]) : 389;
            Server server = new Server(JsonConvert.DeserializeObject<Directory>(File.ReadAllText(strFile)));
            TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
            listener.Start();
            Console.WriteLine("LdapServer ready on 127.0.0.1:{0}", nPort);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => server.Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            string strBound = null;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    for (Ber message; (message = Ber.Read(stream)) != null;)
                    {
                        // Request controls are ignored, so a paged-results search gets all entries
                        // in one reply without a paging cookie, whereas AD honours that control.
                        List<Ber> parts = message.Children();
                        int nId = parts[0].Int;
                        Ber op = parts[1];
                        byte[] byAnswer;
                        switch (op.Tag)
                        {
                            case 0x60: byAnswer = Bind(nId, op, ref strBound); break;
                            case 0x42: return;
                            case 0x63: byAnswer = Search(nId, op, strBound); break;
                            case 0x50: continue;
                            case 0x77: byAnswer = Response(nId, 0x78, ProtocolError, "unsupported extended operation"); break;
                            default: byAnswer = Response(nId, (byte)(op.Tag + 1), ProtocolError, "unsupported operation"); break;
                        }
                        stream.Write(byAnswer, 0, byAnswer.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ldap: " + ex.Message);
            }
        }

        private static byte[] Response(int nId, byte nOp, int nCode, string strMessage)
        {
            return Ber.Tlv(0x30, Ber.Num(0x02, nId), Ber.Tlv(nOp, Ber.Num(0x0a, nCode), Ber.Str(""), Ber.Str(strMessage)));
        }

        /// <summary>Simple bind by DN or by account name; an empty name binds anonymously.</summary>
        private byte[] Bind(int nId, Ber op, ref string strBound)
        {
            List<Ber> parts = op.Children();
            string strName = parts[1].Text, strPassword = parts[2].Text;
            strBound = null;
            if (strName == "") return Response(nId, 0x61, Success, "");
            if (strName == m_Directory.ServiceAccount.Name && strPassword == m_Directory.ServiceAccount.Password)
            {
                strBound = strName;
                return Response(nId, 0x61, Success, "");
            }
            // Only the DN or sAMAccountName is matched here; AD also accepts a userPrincipalName
            // for a simple bind.
            Entry user = m_Directory.Users.FirstOrDefault(u => u.DN.Equals(strName, StringComparison.OrdinalIgnoreCase)
                || u.Values("sAMAccountName").Any(v => v.Equals(strName, StringComparison.OrdinalIgnoreCase)));
            // A name with an empty password is refused here, while AD treats it as an
            // unauthenticated bind and answers success.
            if (user == null || user.Locked || user.Password == "" || user.Password != strPassword)
                return Response(nId, 0x61, InvalidCredentials, "invalid credentials");
            strBound = user.DN;
            return Response(nId, 0x61, Success, "");
        }

        private byte[] Search(int nId, Ber op, string strBound)
        {
            List<Ber> parts = op.Children();
            string strBase = parts[0].Text;
            int nScope = parts[1].Int;
            Ber filter = parts[6];
            // The size limit, time limit and typesOnly flag are ignored, so values come back even
            // when typesOnly asks for attribute names alone, unlike AD.
            List<string> lstAttrs = parts[7].Children().Select(a => a.Text).ToList();

            List<byte[]> lstAnswer = new List<byte[]>();
            // This root DSE has three attributes; AD's also lists others such as dnsHostName and
            // supportedControl.
            if (strBase == "" && nScope == 0)
            {
                // root DSE
                Entry root = new Entry { DN = "", Attributes = new Dictionary<string, List<string>> {
                    { "defaultNamingContext", new List<string> { m_Directory.BaseDN } }, { "namingContexts", new List<string> { m_Directory.BaseDN } },
                    { "supportedLDAPVersion", new List<string> { "3" } } } };
                if (Matches(root, filter)) lstAnswer.Add(ResultEntry(nId, root, lstAttrs));
            }
            else
            {
                if (strBound == null) return Response(nId, 0x65, OperationsError, "a successful bind must be completed on the connection");
                IEnumerable<Entry> entries = m_Directory.Users.Where(e => InScope(e.DN, strBase, nScope));
                // Only user entries are searched: a base search of BaseDN finds nothing, where AD
                // returns the domain object, and a missing base under wider scopes succeeds, where
                // AD answers noSuchObject.
                if (nScope == 0 && !entries.Any() && !strBase.Equals(m_Directory.BaseDN, StringComparison.OrdinalIgnoreCase))
                    return Response(nId, 0x65, NoSuchObject, "no such object");
                lstAnswer.AddRange(entries.Where(e => Matches(e, filter)).Select(e => ResultEntry(nId, e, lstAttrs)));
            }
            lstAnswer.Add(Response(nId, 0x65, Success, ""));
            return lstAnswer.SelectMany(b => b).ToArray();
        }

        private static bool InScope(string strDN, string strBase, int nScope)
        {
            if (strBase == "") return nScope != 0;
            if (nScope == 0) return strDN.Equals(strBase, StringComparison.OrdinalIgnoreCase);
            if (!strDN.EndsWith("," + strBase, StringComparison.OrdinalIgnoreCase)) return false;
            return nScope == 2 || strDN.Substring(0, strDN.Length - strBase.Length - 1).IndexOf(',') < 0;
        }

        private static byte[] ResultEntry(int nId, Entry e, List<string> lstAttrs)
        {
            bool isAll = lstAttrs.Count == 0 || lstAttrs.Contains("*");
            IEnumerable<KeyValuePair<string, List<string>>> attrs = e.Attributes
                .Where(a => isAll || lstAttrs.Any(n => n.Equals(a.Key, StringComparison.OrdinalIgnoreCase)));
            if (lstAttrs.Any(n => n.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase)) || isAll)
                attrs = attrs.Concat(new[] { new KeyValuePair<string, List<string>>("distinguishedName", new List<string> { e.DN }) });
            byte[][] byAttrs = attrs.Select(a => Ber.Tlv(0x30, Ber.Str(a.Key), Ber.Tlv(0x31, a.Value.Select(Ber.Str).ToArray()))).ToArray();
            return Ber.Tlv(0x30, Ber.Num(0x02, nId), Ber.Tlv(0x64, Ber.Str(e.DN), Ber.Tlv(0x30, byAttrs)));
        }

        /// <summary>and, or, not, equality, substrings, ordering, presence and approximate filters.</summary>
        private static bool Matches(Entry e, Ber filter)
        {
            switch (filter.Tag)
            {
                case 0xa0: return filter.Children().All(f => Matches(e, f));
                case 0xa1: return filter.Children().Any(f => Matches(e, f));
                case 0xa2: return !Matches(e, filter.Children()[0]);
                case 0x87: return e.Values(filter.Text).Count > 0;
                case 0xa3:
                case 0xa8:
                {
                    List<Ber> ava = filter.Children();
                    return e.Values(ava[0].Text).Any(v => v.Equals(ava[1].Text, StringComparison.OrdinalIgnoreCase));
                }
                case 0xa5:
                case 0xa6:
                {
                    List<Ber> ava = filter.Children();
                    // Ordering compares text, so for an integer attribute "10" sorts before "9"
                    // here, while AD compares them as numbers.
                    return e.Values(ava[0].Text).Any(v => (String.Compare(v, ava[1].Text, StringComparison.OrdinalIgnoreCase) >= 0) == (filter.Tag == 0xa5));
                }
                case 0xa4:
                {
                    List<Ber> parts = filter.Children();
                    return e.Values(parts[0].Text).Any(v => SubstringMatch(v.ToUpperInvariant(), parts[1].Children()));
                }
                // Extensible-match filters, AD's bitwise and in-chain matching rules among them,
                // never match here.
                default: return false;
            }
        }

        private static bool SubstringMatch(string strValue, List<Ber> pieces)
        {
            int nPos = 0;
            foreach (Ber piece in pieces)
            {
                string strPiece = piece.Text.ToUpperInvariant();
                if (piece.Tag == 0x80) { if (!strValue.StartsWith(strPiece)) return false; nPos = strPiece.Length; }
                else if (piece.Tag == 0x81) { int n = strValue.IndexOf(strPiece, nPos); if (n < 0) return false; nPos = n + strPiece.Length; }
                else if (piece.Tag == 0x82) { if (strValue.Length - strPiece.Length < nPos || !strValue.EndsWith(strPiece)) return false; }
            }
            return true;
        }
    }
}
