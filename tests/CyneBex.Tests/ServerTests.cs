/*
 * Runs the built server end to end with mono. Each test installs a private copy of the build
 * output, starts CyneBex.exe as a console program or under mono-service, drops or removes files in
 * its deploy folder, and waits for the lines that show each step before signalling the server to
 * stop. Expectations are read from the merged console output, buffered from process start, and
 * from the log files the server leaves behind. Counted waits let a test wait for the n-th
 * occurrence of a repeated line, such as a greeting after a redeploy.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace CyneBex.Tests
{
    /// <summary>The server with the kernel, from CyneBex.exe, with files dropped into its deploy folder.</summary>
    public class ServerTests
    {
        [Fact]
        public void CommandLineShowsHelpAndRefusesWhatItDoesNotKnow()
        {
            int exitCode;
            // Help and syntax errors are checked directly in the build folder.
            string help = Program.Run(Files.Build, "CyneBex.exe /?", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Contains("CyneBex Start Environment", help);
            Assert.Contains("[/starttype | /s] = [console | service]", help);

            // An unknown start type prints an error line and the usage text; the exit code is not
            // checked here.
            string wrong = Program.Run(Files.Build, "CyneBex.exe /s=foo", out exitCode);
            Assert.Contains("[ERROR] Wrong syntax for starttype: Unknown starttype 'foo'.", wrong);
            Assert.Contains("Usage:", wrong);

            string folder = Server.Install();
            // Runs in an installed copy; a missing configuration set ends the program with exit
            // code 255.
            string unknown = Program.Run(folder, "CyneBex.exe /s=console /c NoSuch:Set", out exitCode);
            Assert.Equal(255, exitCode);
            Assert.Contains("not able to find configuration-set 'NoSuch:Set'", unknown);
        }

        [Fact]
        public void ConsoleServerRunsUntilSignalledAndShutsDown()
        {
            string folder = Server.Install();
            using (Program server = Server.StartConsole(folder))
            {
                // Server.StartConsole has already waited for readiness, so these startup lines are
                // in the buffer.
                Assert.Contains("Loading configuration file 'cynebex.configuration.xml'.", server.Output());
                Assert.Contains("Created deployment scanner [dir: deploy]", server.Output());
                Assert.Contains("Creating CyneBex service instance 'cynebex:services=Logger'.", server.Output());
                // INT is sent by default. The lines after it show the close event was handled and
                // the ZIP deployer stopped before exit.
                Server.Stop(server);
                Assert.Contains("Detected close event. Invoking server shutdown ...", server.Output());
                Assert.Contains("ZIP deployer successfully stopped", server.Output());
            }
            // The server's own log file records the completed shutdown after the process exits.
            Assert.Contains("Shutdown of microkernel completed.", File.ReadAllText(Path.Combine(folder, "cynebex.log")));
        }

        [Fact]
        public void ServiceStartsUnderMonoServiceAndStopsOnTerm()
        {
            string folder = Server.Install();
            string lockFile = Path.Combine(folder, "service.lock");
            // Points Mono's event log at a local folder under the install, so event log writes can
            // be checked as files.
            var environment = new Dictionary<string, string> { { "MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "eventlog") } };
            // mono-service is given a lock file and the install as working folder. The launching
            // process is waited on to exit, and the service is then reached through its lock file.
            using (Program host = new Program(folder, "-l:" + lockFile + " -d:" + folder + " CyneBex.exe /s=service", environment, "mono-service"))
            {
                host.WaitForExit();
            }
            string log = Path.Combine(folder, "cynebex.service.log");
            // The lock file holds the service's process id, read once both it and a non-empty
            // service log exist.
            Files.WaitUntil(() => File.Exists(log) && new FileInfo(log).Length > 0 && File.Exists(lockFile), "the service's log");
            Files.WaitUntil(() => Directory.Exists(Path.Combine(folder, "eventlog", "Application")), "the event log");
            string pid = File.ReadAllText(lockFile).Trim();
            Files.WaitUntil(() => File.ReadAllText(log).Contains("for '*.zip'"), "the kernel's start");
            // TERM goes straight to the service's pid; the test then waits for its /proc entry to
            // disappear, which ties this test to Linux.
            System.Diagnostics.Process.Start("kill", "-TERM " + pid).WaitForExit();
            Files.WaitUntil(() => !Directory.Exists("/proc/" + pid), "the service to end");
            Assert.Contains("Startup of CyneBex microkernel finished", File.ReadAllText(log));
            Assert.Contains("Shutdown of microkernel completed.", File.ReadAllText(log));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "eventlog", "Application")));
        }

        [Fact]
        public void AssemblyAndServicesDeployWithDependencyAndRedeploy()
        {
            string folder = Server.Install();
            string descriptor = Path.Combine(folder, "deploy", "greeting-service.xml");
            using (Program server = Server.StartConsole(folder))
            {
                // The assembly and its descriptor are dropped after startup. The expected output
                // includes a not-found message for 'test:services=Greeting' besides the greeting.
                File.Copy(Files.TestService, Path.Combine(folder, "deploy", "CyneBex.TestService.dll"));
                File.Copy(Files.Data("greeting-service.xml"), descriptor);
                server.WaitFor("Greeting: 'Hello world', count: 42");
                Assert.Contains("Deploying 'CyneBex.TestService.dll'", server.Output());
                Assert.Contains("GreetingService created: Hello x42", server.Output());
                Assert.Contains("The required service 'test:services=Greeting' has not been found.", server.Output());

                // Removing the descriptor undeploys its services, with the dependent service
                // destroyed before the greeting service stops.
                File.Delete(descriptor);
                server.WaitFor("GreetingService destroyed");
                string output = server.Output();
                Assert.True(output.IndexOf("DependentService destroyed") < output.IndexOf("GreetingService stopped"), output);

                File.Copy(Files.Data("greeting-service.xml"), descriptor);
                // Copying the descriptor back deploys it again, giving the second greeting.
                // Appending a comment changes the file and brings the third.
                server.WaitFor("Greeting: 'Hello world', count: 42", 2);
                File.AppendAllText(descriptor, "<!-- changed -->");
                server.WaitFor("Greeting: 'Hello world', count: 42", 3);
                // Destroyed twice so far: once by the deletion and once by the redeploy of the
                // changed file.
                Assert.Equal(2, Files.Count(server.Output(), "GreetingService destroyed"));

                // A descriptor whose last service fails is undeployed with the services before it.
                File.Delete(descriptor);
                server.WaitFor("GreetingService destroyed", 3);
                // The copied descriptor gets one extra service with class 'x' just before its
                // closing tag; the fourth destruction shows the greeting service undeployed along
                // with it.
                File.WriteAllText(Path.Combine(folder, "deploy", "broken-service.xml"), File.ReadAllText(Files.Data("greeting-service.xml")).Replace("</configuration>", "<service name='broken' class='x' /></configuration>"));
                server.WaitFor("GreetingService destroyed", 4);
                Server.Stop(server);
            }
        }

        [Fact]
        public void InterceptorVetoesItsMethodAfterARestartUntilRemoved()
        {
            string folder = Server.Install();
            string interceptor = Path.Combine(folder, "deploy", "veto-interceptor.xml");
            using (Program server = Server.StartConsole(folder))
            {
                File.Copy(Files.TestService, Path.Combine(folder, "deploy", "CyneBex.TestService.dll"));
                // 'a-service.xml' does not end in '-interceptor.xml'; 'veto-interceptor.xml',
                // added next, does.
                File.Copy(Files.Data("greeting-service.xml"), Path.Combine(folder, "deploy", "a-service.xml"));
                server.WaitFor("Greeting: 'Hello world', count: 42");
                File.Copy(Files.Data("veto-interceptor.xml"), interceptor);
                // With the veto interceptor deployed, Greet yields an empty greeting while
                // GetCount still returns 42 and is not reported as rejected.
                server.WaitFor("Greeting: '', count: 42");
                Assert.Contains("Interceptor 'test:interceptors=Veto' rejected further invocation [class: CyneBex.TestService.GreetingService, method: Greet]", server.Output());
                Assert.DoesNotContain("method: GetCount", server.Output());
                Server.Stop(server);
            }
            // The second run starts from the same install, and the interceptor file still in
            // deploy vetoes Greet from the first greeting on.
            using (Program server = Server.StartConsole(folder))
            {
                server.WaitFor("Greeting: '', count: 42");
                File.Delete(interceptor);
                server.WaitFor("Greeting: 'Hello world', count: 42");

                // A file whose last interceptor fails is undeployed with the interceptors before it.
                int undeployed = Files.Count(server.Output(), "Undeploying interceptor 'test:interceptors=Veto'");
                File.WriteAllText(Path.Combine(folder, "deploy", "broken-interceptor.xml"), File.ReadAllText(Files.Data("veto-interceptor.xml")).Replace("</configuration>", "<interceptor name='broken' class='x' /></configuration>"));
                server.WaitFor("Undeploying interceptor 'test:interceptors=Veto'", undeployed + 1);
                Server.Stop(server);
            }
        }

        [Fact]
        public void ZipArchiveIsExtractedAndDeployedAndAnEscapingEntryIsRefused()
        {
            string folder = Server.Install();
            string archive = Path.Combine(folder, "greeting.zip");
            // Archives are built in the install root and moved into deploy only after the server
            // is ready, so each one arrives complete.
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(Files.TestService, "CyneBex.TestService.dll");
                zip.CreateEntryFromFile(Files.Data("greeting-service.xml"), "greeting-service.xml");
            }
            string escaping = Path.Combine(folder, "escaping.zip");
            using (ZipArchive zip = ZipFile.Open(escaping, ZipArchiveMode.Create))
            {
                // An entry named '../x' points one level above wherever the archive is extracted.
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("../x").Open())) writer.Write("x");
            }
            using (Program server = Server.StartConsole(folder))
            {
                File.Move(escaping, Path.Combine(folder, "deploy", "escaping.zip"));
                File.Move(archive, Path.Combine(folder, "deploy", "greeting.zip"));
                server.WaitFor("Greeting: 'Hello world', count: 42");
                // The good archive is extracted under tmp, in a folder named after it. The
                // escaping one is refused with this message, and no x file appears at the install
                // root.
                server.WaitFor("The ZIP entry '../x' would be extracted outside of the target directory");
                Assert.True(File.Exists(Path.Combine(folder, "tmp", "greeting.zip", "CyneBex.TestService.dll")));
                Assert.False(File.Exists(Path.Combine(folder, "x")));

                File.Delete(Path.Combine(folder, "deploy", "greeting.zip"));
                server.WaitFor("GreetingService destroyed");
                // Deleting the archive undeploys its services, and its extraction folder is
                // removed.
                Files.WaitUntil(() => !Directory.Exists(Path.Combine(folder, "tmp", "greeting.zip")), "the archive's temp folder to go");

                Server.Stop(server, "TERM");
            }
            // TERM stops the server as INT does. After exit, tmp is empty and the log records the
            // completed shutdown.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(folder, "tmp")));
            Assert.Contains("Shutdown of microkernel completed.", File.ReadAllText(Path.Combine(folder, "cynebex.log")));
        }
    }
}
