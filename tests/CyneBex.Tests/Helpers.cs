/*
 * Runs code under test and waits on its text output. Kernel scenarios run in throwaway AppDomains
 * and log into an in-memory recorder. Server tests copy the build output into a temp folder and
 * start its executables as child processes, whose stdout and stderr are buffered together. Every
 * wait, whether on a log line or on program output, goes through one polling loop that checks
 * every 100 ms and gives up after 60 seconds, putting the text seen so far into the timeout
 * message. Tests in this assembly run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyneBex.Kernel.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyneBex.Tests
{
    /// <summary>Runs a static scenario in an AppDomain of its own, so the kernel's singletons start fresh.</summary>
    public class Isolated : MarshalByRefObject
    {
        /// <summary>
        /// Runs in the new domain through the remoting proxy. GetMethod(name) finds only a public
        /// method of that name, and Invoke(null, null) needs that method to be static,
        /// parameterless and returning a string.
        /// </summary>
        public string Invoke(string typeName, string methodName)
        {
            return (string)Type.GetType(typeName).GetMethod(methodName).Invoke(null, null);
        }

        /// <summary>
        /// The delegate itself is not sent across, only its declaring type and method name. So
        /// scenario must name a public static parameterless method returning string, not a lambda
        /// with captured state. The string result comes back into the calling domain.
        /// </summary>
        public static string Run(Func<string> scenario)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            // Giving the new domain the same ApplicationBase lets it load this test assembly and
            // the kernel from the test output folder. The GUID keeps domain names unique.
            AppDomain domain = AppDomain.CreateDomain("isolated-" + Guid.NewGuid(), null, setup);
            try
            {
                // Isolated derives from MarshalByRefObject, so this yields a proxy and the call
                // below executes inside the new domain.
                Isolated runner = (Isolated)domain.CreateInstanceAndUnwrap(typeof(Isolated).Assembly.FullName, typeof(Isolated).FullName);
                return runner.Invoke(scenario.Method.DeclaringType.AssemblyQualifiedName, scenario.Method.Name);
            }
            finally
            {
                // Unloading in finally discards the domain's static state even when the scenario
                // throws.
                AppDomain.Unload(domain);
            }
        }
    }

    /// <summary>Keeps every message that the kernel logs.</summary>
    public class RecordingLogManager : ILogManager
    {
        /// <summary>
        /// Shared between kernel threads that log and the test thread that reads, so every access
        /// takes this list's lock.
        /// </summary>
        private readonly List<string> m_Messages = new List<string>();

        /// <summary>
        /// Configuration is ignored; messages are only recorded.
        /// </summary>
        public void LoadConfiguration() { }
        public void LoadConfiguration(string filename) { }

        public void Log(string message, object[] messageParam, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime)
        {
            // Example: message 'error {0}' with params {7} and an inner exception 'cause', whose
            // own inner is null, gives 'error 7 <= cause'. Each further inner exception adds
            // another ' <= ' segment.
            string text = string.Format(message, messageParam);
            for (Exception e = innerException; e != null; e = e.InnerException) text += " <= " + e.Message;
            lock (m_Messages) m_Messages.Add(text);
        }

        public string Text()
        {
            // One message per line, in the order Log added them under the lock.
            lock (m_Messages) return string.Join("\n", m_Messages);
        }

        public void WaitFor(string text)
        {
            // Re-reads the whole text on each poll, so a line logged before this call also
            // satisfies it.
            Files.WaitUntil(() => Text().Contains(text), "log line '" + text + "'\n" + Text());
        }
    }

    public static class Files
    {
        /// <summary>
        /// The folder above the test output directory, treated as the build output that
        /// Server.Install copies and where command-line tests run CyneBex.exe.
        /// </summary>
        public static string Build = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        public static string TestService = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testdata", "CyneBex.TestService.dll");

        public static string Data(string name)
        {
            // Fixture files are expected under a data folder next to the test binaries.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        /// <summary>A new folder below the application base, which the kernel's appdomains probe.</summary>
        public static string NewFolder()
        {
            // The 'N' format leaves the GUID without hyphens, and each call gets a distinct folder
            // name.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            // The deadline is checked only after a failed poll, so a condition that is true on the
            // first call returns without sleeping.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(100);
            }
        }

        public static int Count(string text, string part)
        {
            int count = 0;
            // The next search starts one character after the previous hit, so overlapping matches
            // count: Count("aaa", "aa") is 2.
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) count++;
            return count;
        }
    }

    /// <summary>A program of the build output, run with mono as a user runs it.</summary>
    public class Program : IDisposable
    {
        /// <summary>
        /// Both redirected streams append here from reader threads, so stdout and stderr lines
        /// interleave in arrival order under this builder's lock.
        /// </summary>
        private readonly StringBuilder m_Output = new StringBuilder();
        public readonly Process Process;

        public Program(string folder, string arguments, IDictionary<string, string> environment = null, string command = "mono")
        {
            ProcessStartInfo start = new ProcessStartInfo(command, arguments);
            start.WorkingDirectory = folder;
            // UseShellExecute must be false for stream redirection and for setting
            // EnvironmentVariables.
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.RedirectStandardInput = true;
            // Entries overwrite inherited variables of the same name; all others are inherited.
            if (environment != null) foreach (var pair in environment) start.EnvironmentVariables[pair.Key] = pair.Value;
            Process = Process.Start(start);
            Process.OutputDataReceived += (sender, e) => { lock (m_Output) m_Output.AppendLine(e.Data); };
            Process.ErrorDataReceived += (sender, e) => { lock (m_Output) m_Output.AppendLine(e.Data); };
            // Asynchronous reading starts after the handlers are attached and keeps draining both
            // pipes while the child runs.
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        public string Output()
        {
            lock (m_Output) return m_Output.ToString();
        }

        public void WaitFor(string text, int count = 1)
        {
            Files.WaitUntil(() => Files.Count(Output(), text) >= count, "'" + text + "' x" + count + " in\n" + Output());
        }

        public int WaitForExit()
        {
            // The timed wait fails the test after 60 seconds with the output so far. The untimed
            // wait that follows returns once the asynchronous readers reach end of stream, so
            // Output() is complete afterwards.
            Assert.True(Process.WaitForExit(60000), "still running:\n" + Output());
            Process.WaitForExit();
            return Process.ExitCode;
        }

        public void Signal(string signal)
        {
            // Sends a named signal through the kill command; for example, 'INT' for pid 1234 runs
            // 'kill -INT 1234'. It waits only for kill itself, not for the target.
            Process.Start("kill", "-" + signal + " " + Process.Id).WaitForExit();
        }

        public static string Run(string folder, string arguments, out int exitCode, IDictionary<string, string> environment = null, string input = null)
        {
            using (Program program = new Program(folder, arguments, environment))
            {
                // Closing stdin, even with no input, gives the program end of file instead of
                // leaving it waiting.
                if (input != null) program.Process.StandardInput.Write(input);
                program.Process.StandardInput.Close();
                exitCode = program.WaitForExit();
                return program.Output();
            }
        }

        public void Dispose()
        {
            // Kills only a process still running.
            if (!Process.HasExited) Process.Kill();
        }
    }

    /// <summary>A copy of the server's build output in a folder of its own.</summary>
    public static class Server
    {
        public static string Install()
        {
            // Each install is a fresh temp folder, so configuration, logs, deploy and tmp state
            // from one test never reach another.
            string folder = Path.Combine(Path.GetTempPath(), "cynebex-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Files.Build, "*", SearchOption.AllDirectories))
            {
                // Strips the Build prefix and its separator; for example, Build '/b' and file
                // '/b/lib/x.dll' give 'lib/x.dll'.
                string relative = file.Substring(Files.Build.Length + 1);
                // Leaves out the tests, update-site and tmp trees and any .log file, so the copy
                // starts without earlier test output.
                if (relative.StartsWith("tests") || relative.StartsWith("update-site") || relative.StartsWith("tmp") || relative.EndsWith(".log")) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, relative)));
                File.Copy(file, Path.Combine(folder, relative));
            }
            return folder;
        }

        public static Program StartConsole(string folder)
        {
            Program server = new Program(folder, "CyneBex.exe /s=console");
            // Returns only after the output names both the '*.zip' and '*-interceptor.xml'
            // patterns, the point the tests take as the server being ready for files dropped into
            // deploy.
            server.WaitFor("for '*.zip'");
            server.WaitFor("for '*-interceptor.xml'");
            return server;
        }

        public static void Stop(Program server, string signal = "INT")
        {
            server.Signal(signal);
            // A clean shutdown is asserted through exit code 0. The signal defaults to INT, and
            // tests also pass TERM.
            Assert.Equal(0, server.WaitForExit());
        }
    }
}
