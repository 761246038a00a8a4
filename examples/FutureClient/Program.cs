// Example host of ucClient: a form holding the control (its events arrive on the message loop),
// every event printed; Login with ID, password and IP, then, once each connected market says 102,
// the account info of both markets, then Logout.
//   mono FutureClient.exe ID PASSWORD IP
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dornerel.API.Future.Client;

namespace FutureClient
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the thread that creates the form and the control to be
        /// single-threaded (STA), and the control's events are then raised on this thread's message
        /// loop.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // With fewer than three arguments the program prints the usage line and exits with 1
            // before any form or control is created.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: FutureClient.exe ID PASSWORD IP");
                return 1;
            }
            Form form = new Form { Text = "FutureClient", ShowInTaskbar = false };
            ucClient client = new ucClient();
            form.Controls.Add(client);

            // setConnected holds the labels that reported 110, and setReady those that reported
            // 102. The account queries wait until every connected label is ready. For example,
            // after F 110, FF 110 and F 102, FF is still missing, so nothing runs until FF 102
            // arrives. A 102 that comes before any 110 meets an empty setConnected and goes ahead
            // at once.
            HashSet<string> setConnected = new HashSet<string>(), setReady = new HashSet<string>();
            // Set after the single round of queries and Logout, so that later 102 reports do not
            // repeat them.
            bool isLoggedOut = false;
            Action<string, string, string> onEvent = (strSide, strCode, strMsg) =>
            {
                Console.WriteLine("{0} {1} {2}", strSide, strCode, strMsg);
                if (strCode == "110") setConnected.Add(strSide);
                if (strCode != "102") return;
                setReady.Add(strSide);
                if (isLoggedOut || !setReady.IsSupersetOf(setConnected)) return;

                string strInfo;
                Console.WriteLine("FQueryAccountInfo: {0} {1}", client.FQueryAccountInfo(out strInfo), strInfo);
                Console.WriteLine("FFQueryAccountInfo: {0} {1}", client.FFQueryAccountInfo(out strInfo), strInfo);
                Console.WriteLine("Logout: {0} {1}", client.Logout(out strInfo), strInfo);
                isLoggedOut = true;
                // This is the Windows Forms timer, which ticks on the message loop. Its tick
                // closes the form three seconds later, and reports that arrive in that time are
                // still printed.
                Timer timer = new Timer { Interval = 3000 };
                timer.Tick += (s, e) => form.Close();
                timer.Start();
            };
            // Each event passes its own label, so a code counts only under that label. A 110 on
            // the F error event would add "F error", not "F".
            client.OnFGeneralReport += (c, m) => onEvent("F", c, m);
            client.OnFErrorReport += (c, m) => onEvent("F error", c, m);
            client.OnFOrderReport += (c, m) => onEvent("F order", c, m);
            client.OnFBulletinReport += (c, m) => onEvent("F bulletin", c, m);
            client.OnFFGeneralReport += (c, m) => onEvent("FF", c, m);
            client.OnFFErrorReport += (c, m) => onEvent("FF error", c, m);
            client.OnFFOrderReport += (c, m) => onEvent("FF order", c, m);
            client.OnFFBulletinReport += (c, m) => onEvent("FF bulletin", c, m);

            int nExit = 0;
            // Login runs from Load, so the form and the control exist before the call.
            form.Load += (s, e) =>
            {
                string strMsg;
                string strCode = client.Login(args[0], args[1], args[2], out strMsg);
                Console.WriteLine("Login: {0} {1}", strCode, strMsg);
                // Any code other than 101 gives exit code 1. BeginInvoke queues Close on the
                // message loop, so it runs after Load has returned.
                if (strCode != "101")
                {
                    nExit = 1;
                    form.BeginInvoke(new Action(form.Close));
                }
            };
            // This call blocks until the form closes, whether after a failed login or on the timer
            // after Logout.
            Application.Run(form);
            // Ends the control's socket threads with the process.
            Environment.Exit(nExit);
            return nExit;
        }
    }
}
