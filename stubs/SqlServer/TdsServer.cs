// Stand-in for SQL Server, which these machines lack: a small TDS 7.4 server on 127.0.0.1 that
// speaks what Mono's managed SqlClient sends (PRELOGIN without encryption, LOGIN7, SQL batches,
// RPC requests, transaction-manager requests), written from the protocol's published
// specification. Each client connection gets one MariaDB connection (MySqlConnector), which does
// the real work; the LOGIN7 database becomes the current one, with "dbo" as its schema.
//   mono SqlServer.exe PORT "MARIADB_CONNECTION_STRING" LOGIN_USER LOGIN_PASSWORD
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int nPort = int.Parse(args[0]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
            listener.Start();
            Console.WriteLine("SqlServer (TDS stand-in) ready on 127.0.0.1:{0}", nPort);
            while (true)
            {
                TdsSession session = new TdsSession(listener.AcceptTcpClient(), args[1], args[2], args[3]);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>Little-endian token writer.</summary>
    public class TdsWriter
    {
        public readonly MemoryStream Stream = new MemoryStream();
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public void U8(int n) { Stream.WriteByte((byte)n); }
        public void U16(int n) { Bytes(BitConverter.GetBytes((ushort)n)); }
        public void U32(long n) { Bytes(BitConverter.GetBytes((uint)n)); }
        public void U64(long n) { Bytes(BitConverter.GetBytes(n)); }
        public void Bytes(byte[] by) { Stream.Write(by, 0, by.Length); }
        public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void BVarByte(byte[] by) { U8(by.Length); Bytes(by); }

        public void Token(int nToken, Action<TdsWriter> body)
        {
            TdsWriter inner = new TdsWriter();
            body(inner);
            U8(nToken);
            U16((int)inner.Stream.Length);
            Bytes(inner.Stream.ToArray());
        }

        public void Done(int nToken, int nStatus, int nCurCmd, long nCount)
        {
            U8(nToken);
            U16(nStatus);
            U16(nCurCmd);
            U64(nCount);
        }

        public void Error(int nNumber, int nClass, string strMessage)
        {
            Token(0xAA, t =>
            {
                // The state is always 1, the server name is fixed, the procedure name is empty and
                // the line number is 1, whatever failed. SQL Server fills these fields from the
                // actual error.
                t.U32(nNumber);
                t.U8(1);
                t.U8(nClass);
                t.UsVarChar(strMessage);
                t.BVarChar("DORNEREL");
                t.BVarChar("");
                t.U32(1);
            });
        }
    }

    /// <summary>A column or parameter type as TDS describes it.</summary>
    public class TdsType
    {
        public byte Type;
        public int Length;
        public byte Precision, Scale;
        public bool Plp;
        public Encoding Encoding = Encoding.Unicode;

        public void WriteInfo(TdsWriter w)
        {
            w.U8(Type);
            switch (Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: w.U8(Length); break;
                case 0x6A: w.U8(Length); w.U8(Precision); w.U8(Scale); break;
                case 0xE7: w.U16(Plp ? 0xFFFF : Length); w.Bytes(TdsWriter.Collation); break;
                case 0xA5: w.U16(Plp ? 0xFFFF : Length); break;
            }
        }

        /// <summary>The TDS type for a value of this .NET type (string for what has no better one).</summary>
        public static TdsType For(Type t, int nSize, int nScale)
        {
            // Column types here come only from the .NET type MySqlConnector reports. A tinyint or
            // smallint column goes out as a 4-byte int, a float as an 8-byte float, and every text
            // or unmapped column as nvarchar. SQL Server instead describes each column by its
            // declared type.
            if (t == typeof(bool)) return new TdsType { Type = 0x68, Length = 1 };
            if (t == typeof(sbyte) || t == typeof(byte) || t == typeof(short) || t == typeof(ushort) || t == typeof(int)) return new TdsType { Type = 0x26, Length = 4 };
            if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong)) return new TdsType { Type = 0x26, Length = 8 };
            if (t == typeof(float) || t == typeof(double)) return new TdsType { Type = 0x6D, Length = 8 };
            if (t == typeof(decimal)) return new TdsType { Type = 0x6A, Length = 17, Precision = 38, Scale = (byte)Math.Max(0, Math.Min(nScale, 38)) };
            if (t == typeof(DateTime)) return new TdsType { Type = 0x6F, Length = 8 };
            if (t == typeof(byte[])) return new TdsType { Type = 0xA5, Length = 8000, Plp = nSize > 8000 || nSize <= 0 };
            return new TdsType { Type = 0xE7, Length = 8000, Plp = nSize > 4000 || nSize <= 0 };
        }

        public void WriteValue(TdsWriter w, object value)
        {
            if (value == null || value is DBNull)
            {
                if (Plp) w.U64(-1);
                else if (Type == 0xE7 || Type == 0xA5) w.U16(0xFFFF);
                else w.U8(0);
                return;
            }
            switch (Type)
            {
                case 0x68: w.U8(1); w.U8(Convert.ToBoolean(value) ? 1 : 0); return;
                case 0x26:
                    w.U8(Length);
                    if (Length == 4) w.Bytes(BitConverter.GetBytes(Convert.ToInt32(value)));
                    else w.Bytes(BitConverter.GetBytes(Convert.ToInt64(value)));
                    return;
                case 0x6D: w.U8(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); return;
                case 0x6A:
                {
                    decimal d = Math.Round(Convert.ToDecimal(value), Scale);
                    decimal dInt = Math.Abs(d) * (decimal)Math.Pow(10, Scale);
                    int[] bits = decimal.GetBits(decimal.Truncate(dInt));
                    w.U8(17);
                    w.U8(d < 0 ? 0 : 1);
                    w.U32(bits[0]); w.U32(bits[1]); w.U32(bits[2]); w.U32(0);
                    return;
                }
                case 0x6F:
                {
                    DateTime dt = Convert.ToDateTime(value);
                    w.U8(8);
                    w.Bytes(BitConverter.GetBytes((int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays));
                    w.U32((long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                    return;
                }
            }
            byte[] by = Type == 0xA5 ? (byte[])value : Encoding.Unicode.GetBytes(value is DateTime
                ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture));
            if (Plp)
            {
                w.U64(by.Length);
                if (by.Length > 0) { w.U32(by.Length); w.Bytes(by); }
                w.U32(0);
                return;
            }
            if (by.Length > Length) Array.Resize(ref by, Length);
            w.U16(by.Length);
            w.Bytes(by);
        }
    }

    /// <summary>Reads the little-endian fields of a request.</summary>
    public class TdsReader
    {
        private readonly byte[] m_byData;
        public int Pos;

        public TdsReader(byte[] byData) { m_byData = byData; }
        public bool More { get { return Pos < m_byData.Length; } }
        public byte Peek { get { return m_byData[Pos]; } }
        public byte U8() { return m_byData[Pos++]; }
        public int U16() { int n = BitConverter.ToUInt16(m_byData, Pos); Pos += 2; return n; }
        public long U32() { long n = BitConverter.ToUInt32(m_byData, Pos); Pos += 4; return n; }
        public long U64() { long n = BitConverter.ToInt64(m_byData, Pos); Pos += 8; return n; }
        public byte[] Bytes(int n) { byte[] by = new byte[n]; Buffer.BlockCopy(m_byData, Pos, by, 0, n); Pos += n; return by; }
        public string Unicode(int nChars) { return Encoding.Unicode.GetString(Bytes(nChars * 2)); }
        public string BVarChar() { return Unicode(U8()); }
        public void SkipAllHeaders() { Pos += (int)BitConverter.ToUInt32(m_byData, Pos); }

        /// <summary>TYPE_INFO of a parameter.</summary>
        public TdsType TypeInfo()
        {
            TdsType t = new TdsType { Type = U8() };
            switch (t.Type)
            {
                case 0x30: case 0x32: t.Length = 1; break;
                case 0x34: t.Length = 2; break;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: t.Length = 4; break;
                case 0x7F: case 0x3C: case 0x3D: case 0x3E: t.Length = 8; break;
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.Length = U8(); break;
                case 0x6A: case 0x6C: t.Length = U8(); t.Precision = U8(); t.Scale = U8(); break;
                case 0x28: break;
                // Time (0x29) and datetimeoffset (0x2B) parameters get through TYPE_INFO, but
                // Value throws NotSupportedException for them. SQL Server accepts both types.
                case 0x29: case 0x2A: case 0x2B: t.Scale = U8(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    t.Length = U16();
                    byte[] byCollation = Bytes(5);
                    if (t.Type == 0xA7 || t.Type == 0xAF) t.Encoding = EncodingOf(byCollation);
                    break;
                }
                case 0xA5: case 0xAD: t.Length = U16(); break;
                default: throw new NotSupportedException("parameter type 0x" + t.Type.ToString("X2"));
            }
            t.Plp = t.Length == 0xFFFF && (t.Type == 0xA7 || t.Type == 0xE7 || t.Type == 0xA5);
            return t;
        }

        private static Encoding EncodingOf(byte[] byCollation)
        {
            int nLcid = byCollation[0] | (byCollation[1] << 8) | ((byCollation[2] & 0x0F) << 16);
            try { return Encoding.GetEncoding(new CultureInfo(nLcid).TextInfo.ANSICodePage); }
            catch (Exception) { return Encoding.GetEncoding(1252); }
        }

        /// <summary>A parameter value of the given type, as a .NET value (null for NULL).</summary>
        public object Value(TdsType t)
        {
            byte[] by;
            if (t.Plp)
            {
                if (U64() == -1) return null;
                MemoryStream ms = new MemoryStream();
                for (int n; (n = (int)U32()) > 0;) ms.Write(Bytes(n), 0, n);
                by = ms.ToArray();
            }
            else if (t.Type == 0xA7 || t.Type == 0xAF || t.Type == 0xE7 || t.Type == 0xEF || t.Type == 0xA5 || t.Type == 0xAD)
            {
                int n = U16();
                if (n == 0xFFFF) return null;
                by = Bytes(n);
            }
            else
            {
                int n = t.Length;
                if (!(t.Type == 0x30 || t.Type == 0x32 || t.Type == 0x34 || t.Type == 0x38 || t.Type == 0x7F || t.Type == 0x3A
                    || t.Type == 0x3B || t.Type == 0x3C || t.Type == 0x3D || t.Type == 0x3E || t.Type == 0x7A)) n = U8();
                if (n == 0) return null;
                by = Bytes(n);
            }
            switch (t.Type)
            {
                case 0xE7: case 0xEF: return Encoding.Unicode.GetString(by);
                case 0xA7: case 0xAF: return t.Encoding.GetString(by);
                case 0xA5: case 0xAD: return by;
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: case 0x26:
                    return by.Length == 1 ? by[0] : by.Length == 2 ? BitConverter.ToInt16(by, 0) : by.Length == 4 ? BitConverter.ToInt32(by, 0) : (object)BitConverter.ToInt64(by, 0);
                case 0x68: return by[0] != 0;
                case 0x3B: case 0x3E: case 0x6D: return by.Length == 4 ? BitConverter.ToSingle(by, 0) : BitConverter.ToDouble(by, 0);
                case 0x3C: case 0x7A: case 0x6E:
                    return (by.Length == 4 ? BitConverter.ToInt32(by, 0) : ((long)BitConverter.ToInt32(by, 0) << 32) | BitConverter.ToUInt32(by, 4)) / 10000m;
                case 0x3A: case 0x3D: case 0x6F:
                    return by.Length == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(by, 0)).AddMinutes(BitConverter.ToUInt16(by, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(by, 0)).AddMilliseconds(BitConverter.ToUInt32(by, 4) / 0.3);
                case 0x6A: case 0x6C:
                {
                    decimal d = 0;
                    for (int i = by.Length - 1; i >= 1; i--) d = d * 256 + by[i];
                    d /= (decimal)Math.Pow(10, t.Scale);
                    return by[0] == 0 ? -d : d;
                }
                case 0x24: return new Guid(by);
                case 0x28: return new DateTime(1, 1, 1).AddDays(by[0] | (by[1] << 8) | (by[2] << 16));
                case 0x2A:
                {
                    long nTime = 0;
                    for (int i = by.Length - 4; i >= 0; i--) nTime = (nTime << 8) | by[i];
                    int nDays = by[by.Length - 3] | (by[by.Length - 2] << 8) | (by[by.Length - 1] << 16);
                    return new DateTime(1, 1, 1).AddDays(nDays).AddTicks(nTime * (long)Math.Pow(10, 7 - t.Scale));
                }
                default: throw new NotSupportedException("parameter type 0x" + t.Type.ToString("X2"));
            }
        }
    }

    public class RpcParam
    {
        public string Name;
        public bool IsOutput;
        public object Value;
    }

    public class TdsSession
    {
        private readonly TcpClient m_Client;
        private readonly NetworkStream m_Stream;
        private readonly string m_strMariaDb, m_strUser, m_strPassword;
        private MySqlConnection m_Conn;
        private MySqlTransaction m_Tx;
        private long m_nTxId = 0;
        private int m_nPacketSize = 4096;

        public TdsSession(TcpClient client, string strMariaDb, string strUser, string strPassword)
        {
            m_Client = client;
            m_Stream = client.GetStream();
            m_strMariaDb = strMariaDb;
            m_strUser = strUser;
            m_strPassword = strPassword;
        }

        public void Run()
        {
            try
            {
                byte nType, nStatus;
                byte[] byPayload;
                while (ReadMessage(out nType, out nStatus, out byPayload))
                {
                    // A reset-connection flag here only rolls back an open transaction. SQL Server
                    // also resets the rest of the session state, such as temporary tables and SET
                    // options, which the MariaDB session keeps in this stub.
                    if ((nStatus & 0x18) != 0 && m_Tx != null)
                    {
                        // reset connection: a pooled connection starts without the old transaction
                        m_Tx.Rollback();
                        m_Tx = null;
                    }
                    TdsWriter w = new TdsWriter();
                    switch (nType)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: if (!Login(w, byPayload)) { Send(w); return; } break;
                        case 0x01: Batch(w, byPayload); break;
                        case 0x03: Rpc(w, byPayload); break;
                        case 0x0E: TransactionManager(w, byPayload); break;
                        // An attention is acknowledged at once and nothing is cancelled. Run
                        // finishes each request before it reads the next packet, so any work it
                        // might cancel is already done.
                        case 0x06: w.Done(0xFD, 0x0020, 0, 0); break;
                        default: w.Error(50000, 16, "unsupported request type " + nType); w.Done(0xFD, 0x0002, 0, 0); break;
                    }
                    Send(w);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("tds: " + ex);
            }
            finally
            {
                if (m_Conn != null) m_Conn.Dispose();
                m_Client.Close();
            }
        }

        private bool ReadMessage(out byte nType, out byte nStatus, out byte[] byPayload)
        {
            MemoryStream ms = new MemoryStream();
            byte[] byHead = new byte[8];
            nType = 0;
            nStatus = 0;
            byPayload = null;
            for (bool isFirst = true; ; isFirst = false)
            {
                if (!ReadExact(byHead)) return false;
                if (isFirst)
                {
                    nType = byHead[0];
                    nStatus = byHead[1];
                }
                byte[] byBody = new byte[((byHead[2] << 8) | byHead[3]) - 8];
                if (!ReadExact(byBody)) return false;
                ms.Write(byBody, 0, byBody.Length);
                if ((byHead[1] & 0x01) != 0) break;
            }
            byPayload = ms.ToArray();
            return true;
        }

        private bool ReadExact(byte[] by)
        {
            for (int nRead = 0; nRead < by.Length;)
            {
                int n = m_Stream.Read(by, nRead, by.Length - nRead);
                if (n <= 0) return false;
                nRead += n;
            }
            return true;
        }

        /// <summary>Sends the tokens as a tabular result (0x04) in packets of the negotiated size.</summary>
        private void Send(TdsWriter w)
        {
            byte[] byData = w.Stream.ToArray();
            int nMax = m_nPacketSize - 8, nOffset = 0;
            byte nId = 1;
            do
            {
                int n = Math.Min(nMax, byData.Length - nOffset);
                byte[] byPacket = new byte[n + 8];
                byPacket[0] = 0x04;
                byPacket[1] = (byte)(nOffset + n >= byData.Length ? 1 : 0);
                byPacket[2] = (byte)((n + 8) >> 8);
                byPacket[3] = (byte)(n + 8);
                byPacket[6] = nId++;
                Buffer.BlockCopy(byData, nOffset, byPacket, 8, n);
                m_Stream.Write(byPacket, 0, byPacket.Length);
                nOffset += n;
            } while (nOffset < byData.Length);
        }

        /// <summary>VERSION, ENCRYPTION (not supported: no TLS), INSTOPT, THREADID, MARS.</summary>
        private void PreLogin(TdsWriter w)
        {
            byte[][] byOptions = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int nOffset = byOptions.Length * 5 + 1;
            for (int i = 0; i < byOptions.Length; i++)
            {
                w.U8(i);
                w.U8(nOffset >> 8); w.U8(nOffset);
                w.U8(byOptions[i].Length >> 8); w.U8(byOptions[i].Length);
                nOffset += byOptions[i].Length;
            }
            w.U8(0xFF);
            foreach (byte[] by in byOptions) w.Bytes(by);
        }

        /// <summary>Checks the login, opens the MariaDB connection on the LOGIN7 database.</summary>
        private bool Login(TdsWriter w, byte[] p)
        {
            Func<int, string> field = nOffset => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, nOffset), BitConverter.ToUInt16(p, nOffset + 2) * 2);
            byte[] byPassword = new byte[BitConverter.ToUInt16(p, 46) * 2];
            Buffer.BlockCopy(p, BitConverter.ToUInt16(p, 44), byPassword, 0, byPassword.Length);
            for (int i = 0; i < byPassword.Length; i++)
            {
                int b = byPassword[i] ^ 0xA5;
                byPassword[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            string strUser = field(40), strDatabase = field(68);
            m_nPacketSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(p, 8)));

            if (strUser != m_strUser || Encoding.Unicode.GetString(byPassword) != m_strPassword)
            {
                w.Error(18456, 14, "Login failed for user '" + strUser + "'.");
                w.Done(0xFD, 0x0002, 0, 0);
                return false;
            }
            try
            {
                m_Conn = new MySqlConnection(new MySqlConnectionStringBuilder(m_strMariaDb) { Database = strDatabase, AllowUserVariables = true, Pooling = false }.ConnectionString);
                m_Conn.Open();
                new MySqlCommand("SET SESSION sql_mode='MSSQL'", m_Conn).ExecuteNonQuery();
            }
            catch (MySqlException ex)
            {
                w.Error(4060, 11, "Cannot open database \"" + strDatabase + "\" requested by the login. " + ex.Message);
                w.Done(0xFD, 0x0002, 0, 0);
                return false;
            }
            w.Token(0xE3, t => { t.U8(1); t.BVarChar(strDatabase); t.BVarChar("master"); });
            w.Token(0xE3, t => { t.U8(7); t.BVarByte(TdsWriter.Collation); t.U8(0); });
            w.Token(0xE3, t => { t.U8(4); t.BVarChar(m_nPacketSize.ToString()); t.BVarChar("4096"); });
            w.Token(0xAD, t => { t.U8(1); t.Bytes(new byte[] { 0x74, 0, 0, 0x04 }); t.BVarChar("DORNEREL"); t.Bytes(new byte[] { 11, 0, 0x0C, 0x38 }); });
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        /// <summary>SQL Server's "dbo." schema is the current database here.</summary>
        private static string ToMariaDb(string strSql)
        {
            return Regex.Replace(strSql, @"(?<![\w'])\[?dbo\]?\s*\.\s*", "", RegexOptions.IgnoreCase);
        }

        private void Batch(TdsWriter w, byte[] p)
        {
            TdsReader r = new TdsReader(p);
            r.SkipAllHeaders();
            string strSql = Encoding.Unicode.GetString(p, r.Pos, p.Length - r.Pos);
            Execute(w, new MySqlCommand(ToMariaDb(strSql), m_Conn, m_Tx), false, null);
        }

        /// <summary>
        /// sp_executesql (statement, declarations, parameters) and stored procedures by name, with
        /// input and output parameters.
        /// </summary>
        private void Rpc(TdsWriter w, byte[] p)
        {
            TdsReader r = new TdsReader(p);
            r.SkipAllHeaders();
            while (r.More)
            {
                int nNameLength = r.U16();
                // Only ProcID 10 (sp_executesql) is recognised by number. Any other ProcID, such
                // as sp_prepare or sp_execute, becomes an empty name and answers error 2812,
                // whereas SQL Server runs those procedures.
                string strProc = nNameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Unicode(nNameLength);
                r.U16();
                List<RpcParam> lstParams = new List<RpcParam>();
                while (r.More && r.Peek != 0xFF && r.Peek != 0x80)
                {
                    RpcParam param = new RpcParam { Name = r.BVarChar() };
                    param.IsOutput = (r.U8() & 0x01) != 0;
                    param.Value = r.Value(r.TypeInfo());
                    lstParams.Add(param);
                }
                if (r.More) r.U8();

                MySqlCommand cmd;
                if (strProc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    cmd = new MySqlCommand(ToMariaDb((string)lstParams[0].Value), m_Conn, m_Tx);
                    // The declaration string that sp_executesql passes second is dropped, so
                    // MariaDB infers parameter types from the values alone. SQL Server types the
                    // parameters from these declarations.
                    lstParams = lstParams.Skip(2).ToList();
                }
                else if (strProc == "")
                {
                    w.Error(2812, 16, "Could not find stored procedure.");
                    w.Done(0xFE, 0x0002, 0, 0);
                    continue;
                }
                else
                {
                    cmd = new MySqlCommand(ToMariaDb(strProc), m_Conn, m_Tx) { CommandType = CommandType.StoredProcedure };
                }
                foreach (RpcParam param in lstParams)
                {
                    MySqlParameter mp = new MySqlParameter(cmd.CommandType == CommandType.StoredProcedure ? param.Name.TrimStart('@') : param.Name, param.Value ?? DBNull.Value);
                    if (param.IsOutput) mp.Direction = param.Value == null ? ParameterDirection.Output : ParameterDirection.InputOutput;
                    cmd.Parameters.Add(mp);
                }
                Execute(w, cmd, true, lstParams);
            }
        }

        /// <summary>
        /// Runs the command and writes its result sets and row counts; an error from MariaDB
        /// becomes an ERROR token with a SQL Server number.
        /// </summary>
        private void Execute(TdsWriter w, MySqlCommand cmd, bool isRpc, List<RpcParam> lstParams)
        {
            int nDone = isRpc ? 0xFF : 0xFD;
            try
            {
                using (cmd)
                {
                    int nAffected;
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            DataTable schema = reader.GetSchemaTable();
                            TdsType[] types = new TdsType[reader.FieldCount];
                            w.U8(0x81);
                            w.U16(types.Length);
                            for (int i = 0; i < types.Length; i++)
                            {
                                DataRow col = schema.Rows[i];
                                types[i] = TdsType.For(reader.GetFieldType(i), Convert.ToInt32(col["ColumnSize"] is DBNull ? 0 : col["ColumnSize"]),
                                    Convert.ToInt32(col["NumericScale"] is DBNull ? 0 : col["NumericScale"]));
                                w.U32(0);
                                // Every column is sent with user type 0 and marked nullable,
                                // whatever the MariaDB column allows. SQL Server reports each
                                // column's real nullability.
                                w.U16(0x0001);
                                types[i].WriteInfo(w);
                                w.BVarChar(reader.GetName(i));
                            }
                            long nRows = 0;
                            while (reader.Read())
                            {
                                w.U8(0xD1);
                                for (int i = 0; i < types.Length; i++) types[i].WriteValue(w, reader.IsDBNull(i) ? null : reader.GetValue(i));
                                nRows++;
                            }
                            w.Done(nDone, 0x0011, 0xC1, nRows);
                        } while (reader.NextResult());
                        nAffected = reader.RecordsAffected;
                    }
                    if (!isRpc)
                    {
                        // As SQL Server: a row count only for INSERT, UPDATE, DELETE and MERGE, none for DDL or SET
                        if (!Regex.IsMatch(cmd.CommandText, @"^\s*(INSERT|UPDATE|DELETE|MERGE)\b", RegexOptions.IgnoreCase)) nAffected = -1;
                        w.Done(0xFD, nAffected >= 0 ? 0x0010 : 0, 0, Math.Max(nAffected, 0));
                        return;
                    }
                    if (nAffected >= 0) w.Done(0xFF, 0x0011, 0, nAffected);
                    for (int i = 0; i < lstParams.Count; i++)
                    {
                        if (!lstParams[i].IsOutput) continue;
                        object value = cmd.Parameters[i].Value;
                        string strName = lstParams[i].Name;
                        int nOrdinal = i;
                        w.U8(0xAC);
                        w.U16(nOrdinal);
                        w.BVarChar(strName);
                        w.U8(0x01);
                        w.U32(0);
                        w.U16(0x0001);
                        // Output parameters always come back as nvarchar, so an int or date output
                        // arrives as text. SQL Server returns each output parameter in its
                        // declared type.
                        TdsType type = new TdsType { Type = 0xE7, Length = 8000 };
                        type.WriteInfo(w);
                        type.WriteValue(w, value);
                    }
                    // The return status is always 0. SQL Server sends the value the procedure
                    // RETURNs.
                    w.U8(0x79);
                    w.U32(0);
                    w.Done(0xFE, 0, 0, 0);
                }
            }
            catch (MySqlException ex)
            {
                w.Error(SqlServerNumber(ex.Number), 16, ex.Message);
                w.Done(isRpc ? 0xFE : 0xFD, 0x0002, 0, 0);
            }
        }

        /// <summary>The SQL Server error numbers callers look at; others keep MariaDB's number.</summary>
        private static int SqlServerNumber(int nMariaDb)
        {
            switch (nMariaDb)
            {
                case 1064: return 156;   // syntax
                case 1146: return 208;   // invalid object name
                case 1054: return 207;   // invalid column name
                case 1062: return 2627;  // duplicate key
                case 1305: return 2812;  // no such stored procedure
                default: return nMariaDb;
            }
        }

        /// <summary>BeginTransaction (5), Commit (7) and Rollback (8) of SqlConnection.</summary>
        private void TransactionManager(TdsWriter w, byte[] p)
        {
            TdsReader r = new TdsReader(p);
            r.SkipAllHeaders();
            int nRequest = r.U16();
            byte[] byId = BitConverter.GetBytes(m_nTxId);
            try
            {
                switch (nRequest)
                {
                    case 5:
                        // The isolation level and transaction name that follow the request type
                        // are not read, so the transaction runs at MariaDB's session default. SQL
                        // Server applies the requested isolation level, and it also supports
                        // transaction-manager requests other than begin, commit and rollback,
                        // which get error 50000 here.
                        m_Tx = m_Conn.BeginTransaction();
                        byId = BitConverter.GetBytes(++m_nTxId);
                        w.Token(0xE3, t => { t.U8(8); t.BVarByte(byId); t.U8(0); });
                        break;
                    case 7:
                    case 8:
                        if (m_Tx == null) throw new InvalidOperationException("no transaction is active");
                        if (nRequest == 7) m_Tx.Commit(); else m_Tx.Rollback();
                        m_Tx = null;
                        w.Token(0xE3, t => { t.U8(nRequest == 7 ? 9 : 10); t.U8(0); t.BVarByte(byId); });
                        break;
                    default:
                        w.Error(50000, 16, "unsupported transaction request " + nRequest);
                        w.Done(0xFD, 0x0002, 0, 0);
                        return;
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (Exception ex)
            {
                w.Error(3902, 16, ex.Message);
                w.Done(0xFD, 0x0002, 0, 0);
            }
        }
    }
}
