using Dornerel.SDK.Utility;
using Xunit;

namespace Dornerel.Tests
{
    /// <summary>
    /// ADHelper against the directory stand-in (stubs/LdapServer) on 127.0.0.1:389, started by
    /// tests/run.sh. ADHelper's target is static, so these run in one collection.
    /// </summary>
    [Collection("ADHelper")]
    public class LdapTests
    {
        public LdapTests()
        {
            // Mono's LDAP client closes a dropped connection in its finalizer; let earlier logins'
            // connections go before this test's login starts.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void Login_KnownUser_OkAndAccountProperties()
        {
            ADHelper.SetADIP("127.0.0.1");
            Assert.Equal(ADHelper.LoginResult.LOGIN_OK, ADHelper.Login("dmwang", "Staff-Pass1"));
            Assert.Equal("王大明", ADHelper.AccountName);
            Assert.Equal("資訊部", ADHelper.AccountDEPART);
            Assert.Equal("Dornerel Futures", ADHelper.AccountCOMPU);
        }

        [Fact]
        public void Login_UnknownUserOrFilterCharacters_DoesntExist()
        {
            ADHelper.SetADIP("127.0.0.1");
            Assert.Equal(ADHelper.LoginResult.LOGIN_USER_DOESNT_EXIST, ADHelper.Login("nobody", "x"));
            Assert.Equal(ADHelper.LoginResult.LOGIN_USER_DOESNT_EXIST, ADHelper.Login("dm*", "Staff-Pass1"));
            Assert.Equal(ADHelper.LoginResult.LOGIN_USER_DOESNT_EXIST, ADHelper.Login("*)(sAMAccountName=dmwang", "Staff-Pass1"));
        }

        [Fact]
        public void Login_WrongPassword_OtherErrorUnderMono()
        {
            // Mono's DirectoryEntry.InvokeGet (the locked-flag read) is not implemented.
            ADHelper.SetADIP("127.0.0.1");
            Assert.Equal(ADHelper.LoginResult.LOGIN_OTHER_ERROR, ADHelper.Login("dmwang", "wrong"));
        }

        [Fact]
        public void Login_NoServer_OtherError()
        {
            ADHelper.SetADIP("127.0.0.2");
            try
            {
                Assert.Equal(ADHelper.LoginResult.LOGIN_OTHER_ERROR, ADHelper.Login("dmwang", "Staff-Pass1"));
            }
            finally
            {
                ADHelper.SetADIP("127.0.0.1");
            }
        }
    }
}
