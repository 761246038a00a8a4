/*
 * Checks a user name and password against an Active Directory server over LDAP and, on success,
 * keeps the user's display name, department and company in static fields. Login first finds the
 * account with GetUser, which searches from a root entry that GetDirectoryObject binds with the
 * service account in strADID_g and strADPW_g. It then checks the password with IsUserValid, which
 * binds with the user's own credentials. Both the search root and the password bind read the
 * static ADPath, so SetADIP must run before Login to target another server, and that change holds
 * for every later caller in the process.
 */
using Dornerel.SDK.Logging;
using System;
using System.Linq;
using System.Text;
using System.DirectoryServices;

namespace Dornerel.SDK.Utility
{
    public class ADHelper
    {
        /// <summary>
        /// Login returns 0 on success and a negative code for each kind of failure;
        /// LOGIN_OTHER_ERROR covers any exception raised during the lookup, the bind or the lock
        /// check.
        /// </summary>
        public enum LoginResult
        {
            LOGIN_OK = 0,
            LOGIN_USER_BAD_PASSWORD = -1,
            LOGIN_USER_DOESNT_EXIST = -2,
            LOGIN_USER_ACCOUNT_INACTIVE = -3,
            LOGIN_OTHER_ERROR = -9
        }

        /// <summary>
        /// Bit values of the directory's userAccountControl attribute; UF_LOCKOUT and
        /// UF_ACCOUNT_LOCKOUT share the value 0x0010.
        /// </summary>
        enum ADAccountOptions
        {
            UF_TEMP_DUPLICATE_ACCOUNT = 0x00000100,
            UF_NORMAL_ACCOUNT = 0x00000200,
            UF_INTERDOMAIN_TRUST_ACCOUNT = 0x00000800,
            UF_WORKSTATION_TRUST_ACCOUNT = 0x00001000,
            UF_SERVER_TRUST_ACCOUNT = 0x00002000,
            UF_DONT_EXPIRE_PASSWD = 0x00010000,
            UF_SCRIPT = 0x0001,
            UF_ACCOUNTDISABLE = 0x0002,
            UF_HOMEDIR_REQUIRED = 0x0008,
            UF_LOCKOUT = 0x0010,
            UF_PASSWD_NOTREQD = 0x0020,
            UF_PASSWD_CANT_CHANGE = 0x0040,
            UF_ACCOUNT_LOCKOUT = 0x0010,
            UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED = 0x0080
        }

        static string ADPath = "LDAP://corp.example";

        /// <summary>
        /// These getters return what the last successful Login read. They stay empty strings until
        /// then and are shared by every caller, so a later Login for another user overwrites them.
        /// </summary>
        public static string AccountName
        {
            get { return _AccountName; }
        }

        public static string AccountDEPART
        {
            get { return _AccountDEPART; }
        }

        public static string AccountCOMPU
        {
            get { return _AccountCOMPU; }
        }

        private static string _AccountName = "";
        private static string _AccountDEPART = "";
        private static string _AccountCOMPU = "";

        public static void SetADIP(string IP) {
            ADPath = string.Format("LDAP://{0}:389", IP);
        }

        public static LoginResult Login(string UserName, string PassWord)
        {
            DirectoryEntry cUserEntry = null;
            try
            {

                // GetUser returns null when no account matches, which maps to
                // LOGIN_USER_DOESNT_EXIST; the entry it returns is owned here and disposed in
                // finally.
                cUserEntry = GetUser(UserName);
                if (cUserEntry != null)
                {
                    if (IsUserValid(UserName,PassWord))
                    {
                        _AccountName = Convert.ToString(cUserEntry.Properties["displayName"].Value);
                        _AccountDEPART = Convert.ToString(cUserEntry.Properties["department"].Value);
                        _AccountCOMPU = Convert.ToString(cUserEntry.Properties["company"].Value);
                        return LoginResult.LOGIN_OK;
                    }
                    else
                    {
                        // A failed bind does not say why, so the lock state is read from the
                        // service-bound entry to tell a locked account from a wrong password; if
                        // reading it throws, the catch returns LOGIN_OTHER_ERROR.
                        bool cIsLocked = (bool)cUserEntry.InvokeGet("IsAccountLocked");
                        if (cIsLocked) { return LoginResult.LOGIN_USER_ACCOUNT_INACTIVE; }
                        else
                        { return LoginResult.LOGIN_USER_BAD_PASSWORD; }

                    }
                }
                else { return LoginResult.LOGIN_USER_DOESNT_EXIST; }
            }
            catch (Exception ex)
            {
                DornerelLogger.Logger.Error("Login 錯誤，錯誤原因:" + ex.ToString());
                return LoginResult.LOGIN_OTHER_ERROR;
            }
            finally { if (cUserEntry != null) cUserEntry.Dispose(); }
        }
        /// <summary>
        /// Opening a DirectoryEntry does not contact the server. RefreshCache forces the bind (Mono's
        /// DirectoryEntry does not implement NativeObject), so any bind failure returns false,
        /// whatever its cause. The entry is closed on both paths.
        /// </summary>
        private static bool IsUserValid(string UserName,string PassWord)
        {
            DirectoryEntry entry = new DirectoryEntry(ADPath, UserName, PassWord);

            try
            {
                entry.RefreshCache();
                return true;
            }

            catch (Exception) { return false; }

            finally { entry.Close(); }
        }

        private static DirectoryEntry GetUser(string UserName)
        {
            DirectoryEntry _entry = GetDirectoryObject();
            DirectorySearcher Searcher = new DirectorySearcher();

            Searcher.SearchRoot = _entry;
            // The name is escaped first, e.g. "a*b" becomes a\2ab, so it matches that literal name
            // instead of acting as a wildcard.
            Searcher.Filter = "(&(objectClass=user)(objectCategory=person)(sAMAccountName=" + EscapeLdapFilterValue(UserName) + "))";
            Searcher.SearchScope = SearchScope.Subtree;

            SearchResult result = Searcher.FindOne();
            // The searcher and root are released once FindOne returns; the result keeps only its
            // path, which is reopened with the service credentials as a new entry the caller must
            // dispose.
            Searcher.Dispose();
            _entry.Dispose();
            if (result != null)
            {
                _entry = new DirectoryEntry(result.Path, strADID_g, strADPW_g);
                return _entry;
            }
            else { return null; }
        }

        /// <summary>
        /// Each of the five special characters becomes a backslash plus its two-digit hex code,
        /// e.g. "j(x)" becomes j\28x\29; null or empty input comes back unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value)) { return value; }

            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        static string strADID_g = "<AD_SERVICE_ACCOUNT>";
        static string strADPW_g = "<AD_SERVICE_PASSWORD>";

        private static DirectoryEntry GetDirectoryObject()
        {
            // A new entry is built on every call at the current ADPath with Secure authentication;
            // GetUser disposes it.
            DirectoryEntry oDE = new DirectoryEntry(ADPath, strADID_g, strADPW_g, AuthenticationTypes.Secure);
            return oDE;
        }
    }
}
