/*
 * Runs the built launcher as a separate dotnet process and checks what it prints and the settings
 * file it leaves behind. One test fakes the service with an HttpListener on port 9399 and counts
 * its requests. The other leaves that port unanswered and times the run. Expected values come from
 * the launcher's config file next to the test binaries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Torritix.Services.Ph.Ome.PhomeLauncher.Tests
{
    // The launches share port 9399 and the settings file; xunit runs one class's tests one at a time.
    public class LauncherTests
    {
        private static string Setting(string key)
        {
            string config = Path.Combine(AppContext.BaseDirectory, "PhomeLauncher.dll.config");
            // Single throws when the key is absent or repeated, so a renamed setting fails the
            // test here.
            return XDocument.Load(config).Descendants("add").Single(e => (string)e.Attribute("key") == key).Attribute("value").Value;
        }

        // Starts the built launcher as a user does, with stubs/ first on PATH, and returns what it printed.
        private static string Launch()
        {
            var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location) { RedirectStandardOutput = true };
            // Prepends with a colon separator, the Unix PATH form, so programs in stubs/ are found
            // before the system's own.
            start.Environment["PATH"] = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs")) + ":" + start.Environment["PATH"];
            using var launcher = Process.Start(start);
            return launcher.StandardOutput.ReadToEnd();
        }

        private static string OpeningConsole()
        {
            return string.Format("opening https://{0}:{1}/DIS", Dns.GetHostEntry("localhost").HostName, Setting("ConsolePort"));
        }

        [Fact]
        public void GetIPv4AddressGivesAnIPv4Address()
        {
            Assert.Equal(AddressFamily.InterNetwork, Program.GetIPv4Address().AddressFamily);
        }

        [Fact]
        public void LaunchRecordsTheStartChecksTheServiceOnceAndOpensTheConsole()
        {
            int checks = 0;
            using var service = new HttpListener();
            service.Prefixes.Add("http://127.0.0.1:9399/PhomePluginWCFService/");
            service.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext check = service.GetContext();
                    Interlocked.Increment(ref checks);
                    check.Response.Close();
                }
            });
            // Taken one second early so a saved time that has lost its fractional seconds still
            // falls in range.
            DateTime before = DateTime.Now.AddSeconds(-1);

            Assert.Contains(OpeningConsole(), Launch());
            Assert.Equal(1, checks);
            Assert.InRange(DateTime.Parse(Setting("LastStartupTime")), before, DateTime.Now);
        }

        [Fact]
        public void LaunchOpensTheConsoleAfterFiveFailedChecksWhenTheServiceIsDown()
        {
            Stopwatch clock = Stopwatch.StartNew();

            Assert.Contains(OpeningConsole(), Launch());
            // No listener runs here, so every check fails, and the run must last at least 50
            // seconds but no more than 59.
            Assert.InRange(clock.Elapsed.TotalSeconds, 50, 59);
        }
    }
}
