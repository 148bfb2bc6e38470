/*
 * Runs the updater executable through Program.Run and checks its printed output. The update test
 * reserves a free loopback port and points http_proxy at it. It also sets MONO_REGISTRY_PATH to a
 * fresh folder and runs an update pack to set the installed version. It then expects an error
 * while nothing listens on the port. Next it starts a Python update site on that port, declines
 * one update and accepts another. Finally it repeats a silent run until its log shows the new
 * version.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CyneBex.Tests
{
    /// <summary>The updater, from CyneBex.Updater.exe, against the stand-in update site.</summary>
    public class UpdaterTests
    {
        [Fact]
        public void HelpPrintsTheUsage()
        {
            int exitCode;
            string help = Program.Run(Files.Build, "CyneBex.Updater.exe /help", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Contains("[/yes-to-all | /y]", help);
            Assert.DoesNotContain("Start CyneBex updating", help);
        }

        [Fact]
        public void UpdateInstallsTheNewestCompatiblePackFromTheNextMirror()
        {
            // Port 0 makes the OS choose an unused port; the listener is stopped again so the
            // Python server can bind that port later.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            string registry = Files.NewFolder();
            string logFile = Path.Combine(registry, "updater.log");
            // The fresh registry folder isolates the installed-version state, and http_proxy sends
            // proxied requests to the local port.
            var environment = new Dictionary<string, string> { { "MONO_REGISTRY_PATH", registry }, { "http_proxy", "http://127.0.0.1:" + port } };
            string site = Path.Combine(Files.Build, "update-site");
            int exitCode;
            Program.Run(site, "site/packs/CyneBex-Update-0.2.1400.exe", out exitCode, environment);

            // Nothing listens on the proxy port yet, so this run must report an error and find no
            // packs.
            string down = Program.Run(Files.Build, "CyneBex.Updater.exe /y", out exitCode, environment);
            Assert.Contains("[ERROR]", down);
            Assert.Contains("No available update packs found.", down);

            using (Program server = new Program(site, "update_site.py " + port, null, "python3"))
            {
                // Retries connecting until the Python server accepts, so the updater never runs
                // before the site is reachable.
                Files.WaitUntil(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, "the update site");

                string declined = Program.Run(Files.Build, "CyneBex.Updater.exe", out exitCode, environment, "N\n");
                Assert.Contains("Installed CyneBex version found: 0.2.1400", declined);
                Assert.Contains("Update pack found: CyneBex 0.2.1500", declined);
                Assert.DoesNotContain("Download update pack", declined);

                string updated = Program.Run(Files.Build, "CyneBex.Updater.exe", out exitCode, environment, "Y\n");
                Assert.Contains("(404) Not Found", updated);
                Assert.Contains("Download update pack from 'http://updates.example/packs/CyneBex-Update-0.2.1500.exe'", updated);
                Assert.Contains("Start update pack installation", updated);

                string again = null;
                // The run is repeated because the install started by the previous run may not have
                // finished yet; the loop ends once the log mentions 0.2.1500.
                Files.WaitUntil(() => (again = Program.Run(Files.Build, "CyneBex.Updater.exe /y /s /l=" + logFile, out exitCode, environment)) != null
                    && File.ReadAllText(logFile).Contains("0.2.1500"), "the pack to install");
                Assert.DoesNotContain("Installed", again);
                Assert.Contains("No available update packs found. CyneBex is currently up to date.", File.ReadAllText(logFile));
            }
        }
    }
}
