/*
 * Exercises the logging subsystem and AppDomainProxy directly, each scenario in an isolated
 * AppDomain whose static counters and logging singleton start fresh. Small fixtures count calls or
 * stand in for a slow log target. The file scenario runs twice, so the second result shows what
 * the first left in a log file that outlives the domain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CyneBex.Kernel.Aop;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Logging;
using Xunit;

namespace CyneBex.Tests
{
    public interface ICounter
    {
        void Increment();
    }

    /// <summary>
    /// Counts Increment calls in a static field so the scenario can see whether a proxied call
    /// reached the object.
    /// </summary>
    public class Counter : ICounter
    {
        public static int Calls;
        public void Increment() { Calls++; }
    }

    /// <summary>
    /// Counts each time it is consulted and always refuses the call.
    /// </summary>
    public class VetoHook : IInterceptorHook
    {
        public static int Asked;
        public bool CallInterceptor(Invocation invocation) { Asked++; return false; }
    }

    public class SlowTarget : ILogTarget
    {
        public static volatile bool Handling;
        public override void Start() { }
        public override void Stop() { }
        /// <summary>
        /// Flags that it has a message in hand, then holds it for 1.5 seconds, longer than the 1000
        /// ms the test allows a Log call.
        /// </summary>
        public override void OnHandleMessage(ILogMessage logMessage) { Handling = true; Thread.Sleep(1500); }
        protected override void DoCleanupManagedResources() { }
        protected override void DoCleanupUnmanagedResources() { }
    }

    /// <summary>Logging and the appdomain proxy through their own code.</summary>
    public class LibraryTests
    {
        private static string ReadOpenFile(string path)
        {
            // FileShare.ReadWrite lets the file be read while the log target still holds it open
            // for writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return reader.ReadToEnd();
        }

        public static string FileTargetScenario()
        {
            // The log file sits in the application base folder, outside any per-run folder, so
            // successive runs append to the same file. 'before' is its content at the start of
            // this run.
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file-target.log");
            string before = File.Exists(logFile) ? File.ReadAllText(logFile) : "";
            string configuration = Path.Combine(Files.NewFolder(), "logging.xml");
            File.WriteAllText(configuration,
                "<configuration><logtarget name='file' class='CyneBex.Kernel.Logging.LogTargets.LogTargetFile'>" +
                "<attribute name='logFilename' value='" + logFile + "' /><attribute name='logThreshold' value='WARNING' />" +
                "</logtarget></configuration>");
            LogManagerMx logManager = LogManagerMx.GetInstance();
            // With threshold WARNING, the NOTICE and DEBUG messages below must not reach the file.
            logManager.LoadConfiguration(configuration);
            logManager.Log("error {0}", new object[] { 7 }, ELogLevel.ERROR, "Test", new Exception("cause"), DateTime.Now);
            logManager.Log("warned", new object[0], ELogLevel.WARN, "Test", null, DateTime.Now);
            logManager.Log("fatal", new object[0], ELogLevel.FATAL, "Test", null, DateTime.Now);
            logManager.Log("notice", new object[0], ELogLevel.NOTICE, "Test", null, DateTime.Now);
            logManager.Log("debug", new object[0], ELogLevel.DEBUG, "Test", null, DateTime.Now);
            string written = "";
            // Waits until the file has more 'fatal' matches than it had at the start, meaning this
            // run's FATAL line is on disk. written keeps the last text read, for the return value.
            Files.WaitUntil(() => Files.Count(written = ReadOpenFile(logFile), "fatal") > Files.Count(before, "fatal"), "the open log file");
            logManager.Dispose();
            return written;
        }

        [Fact]
        public void FileTargetAppendsFormattedMessagesFromItsThresholdOnAsTheyCome()
        {
            // Starting from no file, the second run returns both runs' lines: two 'error 7' lines,
            // with the first run's 'fatal' before the second run's error, which shows appending.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file-target.log"));
            Isolated.Run(FileTargetScenario);
            string log = Isolated.Run(FileTargetScenario);
            Assert.Equal(2, Files.Count(log, "[CAT: Test] [ERROR] error 7"));
            Assert.True(log.IndexOf("fatal") < log.LastIndexOf("error 7"), log);
            Assert.Contains("cause <= 0", log);
            Assert.Contains("[CAT: Test] [WARNING] warned", log);
            Assert.Contains("fatal", log);
            Assert.DoesNotContain("notice", log);
            Assert.DoesNotContain("debug", log);
        }

        public static string SlowTargetScenario()
        {
            LogManagerMx logManager = LogManagerMx.GetInstance();
            LogTargetRegistryMx.GetInstance().Register("slow", new SlowTarget());
            // Waits until the slow target is busy with a message, so the timed Log call below
            // meets a target that stays occupied for about 1.5 seconds.
            Files.WaitUntil(() => SlowTarget.Handling, "the slow target");
            Stopwatch watch = Stopwatch.StartNew();
            logManager.Log("while the target works", new object[0], ELogLevel.ERROR, "Test", null, DateTime.Now);
            // Measures only how long Log blocks the caller.
            long elapsed = watch.ElapsedMilliseconds;
            logManager.Dispose();
            return elapsed.ToString();
        }

        public static string UntargetedScenario()
        {
            LogManagerMx logManager = LogManagerMx.GetInstance();
            // No target is registered in this domain, so the message is still waiting when Dispose
            // runs.
            logManager.Log("queued", new object[0], ELogLevel.ERROR, "Test", null, DateTime.Now);
            logManager.Dispose();
            return "disposed";
        }

        [Fact]
        public void LoggingHoldsUpNeitherCallersNorShutdown()
        {
            Assert.True(long.Parse(Isolated.Run(SlowTargetScenario)) < 1000);
            // Dispose must return with that message still queued; the background thread and 30
            // second Join report a hang as a failure.
            Thread dispose = new Thread(() => Isolated.Run(UntargetedScenario)) { IsBackground = true };
            dispose.Start();
            Assert.True(dispose.Join(30000), "disposing with queued messages and no target hangs");
        }

        public static string ProxyScenario()
        {
            AppDomainProxy proxy = new AppDomainProxy();
            // Creates a Counter by type name with no constructor arguments and keeps it under the
            // key 'counter' for later calls.
            proxy.CreateTypeInstance(typeof(Counter).FullName, new string[0], new object[0], "counter");
            proxy.CallMethod("counter", "Increment", new string[0], new object[0]);
            // Calls is 1 here, and the handle the proxy returns for the key is a
            // MarshalByRefObject.
            string result = "calls " + Counter.Calls + ", proxy is MarshalByRefObject: " + (proxy.GetRemoteProxyInstance("counter") is MarshalByRefObject);

            // With the hook set, the test expects one consultation across this creation and call,
            // and the Increment to be refused, so Calls stays 1.
            proxy.SetInterceptorHook(new VetoHook());
            proxy.CreateTypeInstance(typeof(Counter).FullName, new string[0], new object[0], "vetoed");
            proxy.CallMethod("vetoed", "Increment", new string[0], new object[0]);
            return result + "; after veto calls " + Counter.Calls + ", asked " + VetoHook.Asked;
        }

        [Fact]
        public void CallsReachTheObjectThroughItsProxyUnlessTheHookVetoes()
        {
            Assert.Equal("calls 1, proxy is MarshalByRefObject: True; after veto calls 1, asked 1", Isolated.Run(ProxyScenario));
        }
    }
}
