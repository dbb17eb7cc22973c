/*
 * Uses Telnet sessions to rename the controller's LocalMgr.exe to LocalMgrX.exe and, in a later
 * session, back again, restarting the controller each time through Platinfo.exe -r. Each session
 * method opens a new TelnetWrapper, logs in with the stored credentials, and sends commands one at
 * a time. WaitforEcho paces each command, while OnDataAvailable logs incoming output, appends it
 * to strTelRcv and raises the flag that WaitforEcho polls. Authenticate must be called before a
 * session if the anonymous defaults are not wanted.
 */
using System;
using De.Mud.Telnet;
using CalriNoLecSupport;


namespace LecServerLoader
{
    public class LoaderTelnet
    {
        // private
        private TelnetWrapper t;
        private bool bTelnetData;
        private Form1 oForm1;
        private string strUsername = "anonymous";
        private string strPassword = "anonymous";
        bool bTelnetEcho = true;
        string strTelRcv = "";
            
        public LoaderTelnet(Form1 f) { oForm1 = f; }

        public void Authenticate(string pstrUsername, string pstrPassword) {
            strUsername = pstrUsername;
            strPassword = pstrPassword;
        }


        /// <summary>
        /// In point-to-point mode, this first runs Platinfo.exe with the target address and the
        /// mask 255.255.0.0. It then checks that the address Platinfo reports matches the target
        /// before doing the rename.
        /// </summary>
        public bool TelnetStopOldServer(string strTargetIPAddress, int iPort) {
            bool bSuccess = true;
            t = new TelnetWrapper();
            t.Disconnected += new DisconnectedEventHandler(this.OnDisconnect);
            t.DataAvailable += new DataAvailableEventHandler(this.OnDataAvailable);
            t.TerminalType = "NETWORK-VIRTUAL-TERMINAL";
            t.Hostname = strTargetIPAddress;
            t.Port = iPort;

            ECUtils.LogWrite("Telnet Connecting ...");
            try {
                t.Connect();
                bTelnetData = false;
                t.Receive();
                WaitforEcho(2);

                Login();

                if (oForm1.m_bPointToPointNet) {
                    t.Send("CD Windows" + t.CRLF);
                    WaitforEcho(2);

                    t.Send("Platinfo.exe -i " + strTargetIPAddress + t.CRLF);
                    WaitforEcho(5);
                    t.Send("Platinfo.exe -n " + "255.255.0.0" + t.CRLF);
                    WaitforEcho(5);
                    t.Send("Platinfo.exe -s" + t.CRLF);
                    WaitforEcho(5);
                    t.Send("Platinfo.exe" + t.CRLF);
                    WaitforEcho(5);

                    // Verify the IP Address
                    int iIndex = strTelRcv.IndexOf("169.254.");
                    int iLength = strTelRcv.IndexOf(",") - iIndex;
                    if (strTargetIPAddress.CompareTo(strTelRcv.Substring(iIndex, iLength)) != 0)
                    {
                        ECUtils.LogWrite(strTargetIPAddress + " Static IP address setting failed. '" + strTelRcv.Substring(iIndex, iLength) + "'");
                        t.Disconnect();
                        // This early return skips the WaitRestart call at the end.
                        return (false);
                    }
                    else
                    {
                        ECUtils.LogWrite(strTargetIPAddress + " Static IP address setting SUCCEEDED. '" + strTelRcv.Substring(iIndex, iLength) + "'");
                    }

                    t.Send("CD ../" + t.CRLF);
                    WaitforEcho(2);
                }

                t.Send("CD Disk/LEC" + t.CRLF);
                WaitforEcho(2);

                t.Send("ren LocalMgr.exe LocalMgrX.exe" + t.CRLF);
                WaitforEcho(2);

                t.Send("CD ../../Windows" + t.CRLF);
                WaitforEcho(2);

                t.Send("start Platinfo.exe -r" + t.CRLF
                    + "exit" + t.CRLF);
                WaitforEcho(2);
            }
            catch (Exception e) {
                oForm1.DisplayMsg("ERROR: Telnet exception: " + e.Message);
                t.Disconnect();
                bSuccess = false;
            }

            // The wait runs even after an exception, so a failed session still pauses for the
            // restart.
            oForm1.WaitRestart(25);
            return (bSuccess);
        }


        public bool TelnetStartNewServer(string strTargetIPAddress, int iPort) {
            bool bSuccess = true;
            t = new TelnetWrapper();
            t.Disconnected += new DisconnectedEventHandler(this.OnDisconnect);
            t.DataAvailable += new DataAvailableEventHandler(this.OnDataAvailable);
            t.TerminalType = "NETWORK-VIRTUAL-TERMINAL";
            t.Hostname = strTargetIPAddress;
            t.Port = iPort;

            ECUtils.LogWrite("Telnet Connecting ...");
            try {
                t.Connect();
                bTelnetData = false;
                t.Receive();
                WaitforEcho(2);

                Login();

                t.Send("CD Disk/LEC" + t.CRLF);
                WaitforEcho(2);

                t.Send("ren LocalMgrX.exe LocalMgr.exe" + t.CRLF);
                WaitforEcho(2);

                t.Send("CD ../../Windows" + t.CRLF);
                WaitforEcho(2);

                if (oForm1.m_bPointToPointNet) {
                    t.Send("Platinfo.exe -a" + t.CRLF);
                    WaitforEcho(5);
                }

                t.Send("start Platinfo.exe -r" + t.CRLF
                        + "exit" + t.CRLF);
                WaitforEcho(2);
            }
            catch (Exception e) {
                oForm1.DisplayMsg("ERROR: exception: " + e.Message);
                t.Disconnect();
                bSuccess = false;
            }

            oForm1.WaitRestart(25);
            return (bSuccess);
        }


        private void Login() {
            // Turning echo off keeps the responses to the username and password out of the log and
            // out of strTelRcv.
            bTelnetEcho = false;
            t.Send(strUsername + t.CRLF);
            WaitforEcho(2);
            t.Send(strPassword + t.CRLF);
            WaitforEcho(2);
            bTelnetEcho = true;
        }


        /// <summary>
        /// Returns only after about iMax + 1 seconds pass with no new data; any data seen during a
        /// one-second check resets the countdown. For example, with iMax 2 and a silent line, it
        /// sleeps three times and then returns. Each call also steps the form's progress bar.
        /// </summary>
        private void WaitforEcho(int iMax) {
            // Clearing the buffer here means strTelRcv afterwards holds only the reply to the
            // command just sent.
            strTelRcv = "";
            int i = iMax;
            do {
                System.Threading.Thread.Sleep(1000);
                if (bTelnetData) {
                    bTelnetData = false;
                    i = iMax;
                }
                if (bTelnetData) break;
            } while (i-- > 0);
            bTelnetData = false;

            oForm1.progressBar1.PerformStep();
            oForm1.Refresh();
        }


        private void OnDataAvailable(object sender, Net.Graphite.Telnet.DataAvailableEventArgs e) {
            if (bTelnetEcho) {
                ECUtils.LogWrite(e.Data);
                strTelRcv += e.Data;
            }
            else ECUtils.LogWrite("Telnet Authenticate.");
            
            // Set on every chunk, whether or not it was logged, so output during login still
            // extends the wait.
            bTelnetData = true;
        }


        private void OnDisconnect(object sender, EventArgs e) {
            ECUtils.LogWrite("\nTelnet Disconnected.\n\n");
        }
    }
}
