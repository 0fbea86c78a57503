using System.Net.Sockets;
using Torritix.Services.PHome.Setting;
using System;
using System.Diagnostics;
using System.Net;

namespace Torritix.Services.Ph.Ome.PhomeLauncher
{
    public class Program
    {
        private static Settings m_Settings;

        public static IPAddress GetIPv4Address()
        {
            IPAddress hostIPv4 = IPAddress.Parse("127.0.0.1");
            // An empty name resolves the local machine's addresses. If none of them is IPv4, the
            // loopback address is returned.
            IPAddress[] hostIPAddresses = Dns.GetHostAddresses("");

            foreach (IPAddress hostIPAddress in hostIPAddresses)
            {
                if (hostIPAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    //We want only IPv4 Address.
                    hostIPv4 = hostIPAddress;
                    break;
                }
            }
            return hostIPv4;
        }
        private static void Main(string[] args)
        {
            // Any failure here is written to the error output, and then no browser window opens.
            try
            {
                m_Settings = Settings.GetInstance();
                // The start time is set before any lookup, so it is recorded even if the launch
                // later fails.
                m_Settings.LastStartupTime = System.DateTime.Now.ToString();
                string hostName = string.Empty;
                try
                {
                    // If the name lookup fails, the next fallback is a reverse lookup of the first
                    // IPv4 address. The last fallback is the address text itself.
                    hostName = System.Net.Dns.GetHostEntry("localhost").HostName;
                }
                catch (System.Exception ex)
                {
                    EventLog.WriteEntry("Torritix Open Manage Systems Essentials", ex.ToString(), EventLogEntryType.Error);
                    try
                    {
                        hostName = System.Net.Dns.GetHostEntry(GetIPv4Address()).HostName;
                    }
                    catch (System.Exception exc)
                    {
                        EventLog.WriteEntry("Torritix Open Manage Systems Essentials", exc.ToString(), EventLogEntryType.Error);
                        hostName = GetIPv4Address().ToString();
                    }                    
                }                
                // The loop makes at most five checks and ends at the first success. It only sleeps
                // after a failed check, so the wait is at most 50 seconds. The browser opens whether
                // or not the service ever answered.
                for (int retryCount = 0; retryCount < 5; retryCount++)
                {
                    if (!CheckWcfServiceRunning())
                        System.Threading.Thread.Sleep(10000);
                    else
                        break;
                }
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(string.Format("https://{0}:{1}/{2}", hostName, m_Settings.ConsolePort, "DIS")) { UseShellExecute = true });
                
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Check the Wcf Service is up and running. If not returns false.
        /// </summary>
        private static bool CheckWcfServiceRunning()
        {
            try
            {
                System.Net.WebResponse response = null;
                bool wasSuccess = true;
                // Redirects are turned off, so a 3xx reply counts as not running rather than being
                // followed. Error statuses make GetResponse throw, and the catch turns that into
                // false.
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://127.0.0.1:9399/PhomePluginWCFService/Service?wsdl");
                request.AllowAutoRedirect = false;
                response = request.GetResponse();
                if (((System.Net.HttpWebResponse)response).StatusCode != System.Net.HttpStatusCode.OK)
                    wasSuccess = false;
                response.Close();
                return wasSuccess;
            }
            catch (System.Exception )
            {
                return false;
            }
        }
    }
}
