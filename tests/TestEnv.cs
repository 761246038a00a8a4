/*
 * Gives the tests one certificate folder for the whole run, exported through MELRATIX_CERT_DIR,
 * finds the repository root by its solution file, and runs the certificate script into that
 * folder. It also waits on conditions while pumping WinForms messages, so the control's events can
 * be delivered during the wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Dornerel.Tests
{
    /// <summary>
    /// Paths and small waits shared by the tests.
    /// </summary>
    public static class TestEnv
    {
        /// <summary>The certificate stand-in's folder for this run.</summary>
        public static readonly string CertDir = Environment.GetEnvironmentVariable("MELRATIX_CERT_DIR") ?? NewTempDir();

        static TestEnv()
        {
            // Field initializers run before this body, so CertDir is already chosen; writing it
            // back to the environment lets processes started later read the same folder, even when
            // it is a new temporary one.
            Environment.SetEnvironmentVariable("MELRATIX_CERT_DIR", CertDir);
        }

        public static string RepoRoot
        {
            get
            {
                // Walks up from the test binaries' folder until a directory holds Dornerel.sln; if
                // none does, GetDirectoryName eventually returns null and Path.Combine throws.
                string strDir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(strDir, "Dornerel.sln"))) strDir = Path.GetDirectoryName(strDir);
                return strDir;
            }
        }

        public static string NewTempDir()
        {
            // Format N gives 32 hex digits without hyphens, so each call names a new folder.
            string strDir = Path.Combine(Path.GetTempPath(), "dornerel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        /// <summary>Runs the certificate stand-in's script: a certificate for strId into strDir.</summary>
        public static string IssueCert(string strId, string strFrom, string strTo)
        {
            string strDir = CertDir;
            // The script path and the target folder are quoted for bash; the ID and the two dates
            // are passed unquoted.
            ProcessStartInfo psi = new ProcessStartInfo("bash", string.Format("\"{0}\" {1} {2} {3} \"{4}\"",
                Path.Combine(RepoRoot, "stubs", "MelratixCAPIATLLib", "issue-cert.sh"), strId, strFrom, strTo, strDir));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a full output pipe cannot block the
                // script.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("issue-cert.sh failed");
            }
            return Path.Combine(strDir, strId + ".p12");
        }

        /// <summary>Pumps the WinForms messages (the control's events arrive there) until cond holds.</summary>
        public static bool WaitFor(Func<bool> cond, int nMilliseconds = 15000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nMilliseconds);
            // cond is checked before any waiting, so a condition that already holds returns true
            // at once; otherwise messages are pumped every 10 ms until the deadline, 15000 ms by
            // default, and the method then returns false.
            while (!cond())
            {
                if (DateTime.Now > dtEnd) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
