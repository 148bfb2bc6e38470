/*
 * Drives the kernel in-process against configuration files written per test. Each public static
 * scenario builds a KernelMx with a RecordingLogManager and a fresh folder, acts through the
 * kernel's singleton managers, disposes the kernel and returns a string summary. The matching
 * [Fact] receives that summary from Isolated.Run and asserts on it. Running each scenario in its
 * own AppDomain gives it new singletons and resets CountingInterceptor's static count. Scenarios
 * wait for a log line before using managers, except the stop scenario, which stops deployment
 * while the kernel is still starting.
 */
using System;
using System.IO;
using System.Threading;
using CyneBex.Kernel;
using CyneBex.Kernel.Aop;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Configuration;
using CyneBex.Kernel.Deployment;
using CyneBex.Kernel.Deployment.Deployer;
using CyneBex.Kernel.Service;
using Xunit;

namespace CyneBex.Tests
{
    /// <summary>
    /// Vetoes every invocation it is asked about by returning false, and counts the asks in a
    /// static field that starts at zero in each isolated domain.
    /// </summary>
    public class CountingInterceptor : IInterceptor
    {
        public static int Asked;
        public bool Interception(Invocation invocation) { Asked++; return false; }
    }

    /// <summary>The kernel, each scenario in an AppDomain of its own.</summary>
    public class KernelTests
    {
        /// <summary>The deployment thread has started the kernel's services, so the kernel may stop.</summary>
        private const string BasicServicesStarted = "Creating CyneBex service instance 'cynebex:services=Logger'.";

        private static string Attribute(string name, string type, string value)
        {
            // Builds one attribute element with single-quoted XML attribute values; value is
            // inserted as is.
            return "<attribute name='" + name + "' type='" + type + "' value='" + value + "' />";
        }

        /// <summary>A configuration file whose set 'default' uses the given folder.</summary>
        private static string Configure(string folder, string otherSets)
        {
            // Only deploy is created here; scenarios that need lib create it themselves.
            Directory.CreateDirectory(Path.Combine(folder, "deploy"));
            string file = Path.Combine(folder, "configuration.xml");
            // otherSets is placed before the 'default' set, which points temp, static lib and
            // deploy at subfolders of folder and uses a scan-interval of 200.
            File.WriteAllText(file, "<configuration>" + otherSets +
                "<configuration-set name='default'><kernel>" +
                Attribute("temp-directory", "System.String", Path.Combine(folder, "tmp")) +
                Attribute("static-lib-path", "System.String", Path.Combine(folder, "lib")) +
                "</kernel><deployment-scanner name='deploy'>" +
                Attribute("target-dir", "System.String", Path.Combine(folder, "deploy")) +
                Attribute("scan-interval", "System.Int32", "200") +
                "</deployment-scanner></configuration-set></configuration>");
            return file;
        }

        private static string Describe()
        {
            KernelConfiguration kernel = ConfigurationMx.GetKernelConfiguration();
            // Describes only the first scanner of the loaded set.
            DeploymentScannerConfiguration scanner = ConfigurationMx.GetDeploymentScannerConfiguration()[0];
            // Only the last path segments are shown, so the result does not depend on the random
            // folder name. An empty injected list shows as nothing between 'injected' and ';'.
            return "temp " + Path.GetFileName(kernel.temporaryDirectory) + ", lib " + Path.GetFileName(kernel.staticLibPath)
                + ", recursive " + kernel.staticLibSearchRecursive + ", injected " + string.Join(",", kernel.injectedLibs)
                + "; scanner " + scanner.name + ", interval " + scanner.searchInterval + ", recursive " + scanner.searchRecursive;
        }

        public static string ConfigurationScenario()
        {
            string folder = Files.NewFolder();
            // The 'other' set gives no static-lib-path, yet the test expects 'lib lib' after
            // loading it, together with its own temp, recursion, injected lib and scanner values.
            string file = Configure(folder,
                "<configuration-set name='other'><kernel>" +
                Attribute("temp-directory", "System.String", "scratch") +
                Attribute("static-lib-search-recursive", "System.Boolean", "false") +
                "<injected-libs><injected-lib value='extra.dll' /></injected-libs></kernel>" +
                "<deployment-scanner name='second'>" + Attribute("scan-interval", "System.Int32", "250") +
                Attribute("search-recursive", "System.Boolean", "false") + "</deployment-scanner></configuration-set>");
            RecordingLogManager log = new RecordingLogManager();
            KernelMx kernel = new KernelMx(log, "default", file);
            // Waiting for the logger service's line means 'default' is loaded before it is
            // described.
            log.WaitFor(BasicServicesStarted);
            string result = Describe();
            // Reloads the same file with set 'other' through the configuration singleton while the
            // kernel is still running.
            ConfigurationMx.GetInstance().LoadFile(file, "other");
            result += " | " + Describe();
            try
            {
                // An unknown set name throws, and its message becomes the third '|'-separated
                // part.
                ConfigurationMx.GetInstance().LoadFile(file, "NoSuchSet");
            }
            catch (Exception e)
            {
                result += " | " + e.Message;
            }
            kernel.Dispose();
            return result;
        }

        [Fact]
        public void ConfigurationSetsGiveTypedValuesAndDefaults()
        {
            // Splitting on '|' keeps the spaces around each separator, which is why the expected
            // strings start or end with a space.
            string[] results = Isolated.Run(ConfigurationScenario).Split('|');
            Assert.Equal("temp tmp, lib lib, recursive True, injected ; scanner deploy, interval 200, recursive True ", results[0]);
            Assert.Equal(" temp scratch, lib lib, recursive False, injected extra.dll; scanner second, interval 250, recursive False ", results[1]);
            Assert.Contains("not able to find configuration-set 'NoSuchSet'", results[2]);
        }

        public static string StaticLibServiceScenario()
        {
            string folder = Files.NewFolder();
            string file = Configure(folder, "");
            // The test service assembly goes into the configured static-lib-path; only its
            // descriptor goes into deploy.
            Directory.CreateDirectory(Path.Combine(folder, "lib"));
            File.Copy(Files.TestService, Path.Combine(folder, "lib", "CyneBex.TestService.dll"));
            File.Copy(Files.Data("greeting-service.xml"), Path.Combine(folder, "deploy", "greeting-service.xml"));

            RecordingLogManager log = new RecordingLogManager();
            KernelMx kernel = new KernelMx(log, "default", file);
            // Waits until the deployed services have logged the greeting.
            log.WaitFor("Greeting: 'Hello world', count: 42");
            // Stopping the required service stops the service that requires it first.
            ServiceManagerMx.GetInstance().StopService("test:services=Greeting");
            kernel.Dispose();
            // The current domain's name and the count of entries left in tmp are appended for the
            // test to compare.
            return log.Text() + "\nkernel domain: " + AppDomain.CurrentDomain.FriendlyName
                + "\nleft in temp: " + Directory.GetFileSystemEntries(Path.Combine(folder, "tmp")).Length;
        }

        [Fact]
        public void ServiceOfAStaticLibRunsInItsOwnAppDomainUntilTheKernelStops()
        {
            string log = Isolated.Run(StaticLibServiceScenario);
            // Takes the domain name from the creation line; for example, 'GreetingService created:
            // Hello x42 in <domain>' followed by a newline yields '<domain>'.
            string created = log.Substring(log.IndexOf("GreetingService created: Hello x42 in "));
            string domain = created.Substring(created.IndexOf(" in ") + 4).Split('\n')[0];
            // The service's domain is named after its descriptor file and differs from the domain
            // the kernel ran in.
            Assert.EndsWith("greeting-service.xml", domain);
            Assert.DoesNotContain("kernel domain: " + domain, log);
            // The order shows the dependent service stopped before the service it requires.
            Assert.True(log.IndexOf("DependentService stopped") < log.IndexOf("GreetingService stopped"), log);
            Assert.Contains("GreetingService destroyed", log);
            Assert.Contains("GreetingService domain unloaded", log);
            Assert.Contains("left in temp: 0", log);
        }

        public static string StopRightAfterStartScenario()
        {
            RecordingLogManager log = new RecordingLogManager();
            // No log line is awaited, so Stop can run while the deployment thread is still
            // starting.
            KernelMx kernel = new KernelMx(log, "default", Configure(Files.NewFolder(), ""));
            DeploymentManagerMx manager = DeploymentManagerMx.GetInstance();
            manager.Stop();
            string result = "scanner stopped: " + log.Text().Contains("Stopped deployment scanner");

            // Keys look like '700:.txt'. The second suffix, '-notes.txt', ends with the first, and
            // the registry lookup shows it was registered as its own entry.
            manager.RegisterDeployer("700:.txt", new ServiceDeployer());
            manager.RegisterDeployer("700:-notes.txt", new ServiceDeployer());
            result += ", longer suffix registered: " + (DeployerRegistryMx.GetInstance().GetObject("700:-notes.txt") != null);
            kernel.Dispose();
            return result;
        }

        [Fact]
        public void DeploymentStopsRightAfterStartAndTakesEachSuffix()
        {
            string result = null;
            // A background thread plus a timed Join turn a hanging kernel into a failed assertion
            // after 60 seconds instead of a stuck test run.
            Thread run = new Thread(() => result = Isolated.Run(StopRightAfterStartScenario)) { IsBackground = true };
            run.Start();
            Assert.True(run.Join(60000), "the kernel hangs");
            Assert.Equal("scanner stopped: True, longer suffix registered: True", result);
        }

        private static Invocation Call(string className, string methodName)
        {
            Invocation invocation = new Invocation();
            invocation.className = className;
            invocation.methodName = methodName;
            return invocation;
        }

        public static string InterceptorScenario()
        {
            string folder = Files.NewFolder();
            RecordingLogManager log = new RecordingLogManager();
            KernelMx kernel = new KernelMx(log, "default", Configure(folder, ""));
            log.WaitFor(BasicServicesStarted);

            string name = "test:interceptors=Counting";
            InterceptorManagerMx manager = InterceptorManagerMx.GetInstance();
            // The interceptor is described through setters before CreateInterceptor brings it into
            // service by name.
            InterceptorMx interceptor = manager.Create(name);
            interceptor.SetInterceptorName(name);
            interceptor.SetClazz(typeof(CountingInterceptor).FullName);
            interceptor.SetTargetAppDomain(AppDomainManagerMx.GetInstance().GetMainDeploymentAppDomain());
            interceptor.SetSearchKernelScope(true);
            // Filters are regular expressions matching class names that end in GreetingService and
            // the method named exactly Greet.
            interceptor.AddClassFilter("GreetingService$", null);
            interceptor.AddMethodFilter("^Greet$");
            manager.CreateInterceptor(name);

            // CallInterceptor returns false for a vetoed call. Test.GreetingService.Greet matches
            // both filters and gives False. GetCount fails the method filter and Test.OtherService
            // fails the class filter, so both give True without asking, and Asked is 1.
            string result = manager.CallInterceptor(Call("Test.GreetingService", "Greet")) + " "
                + manager.CallInterceptor(Call("Test.GreetingService", "GetCount")) + " "
                + manager.CallInterceptor(Call("Test.OtherService", "Greet")) + " asked " + CountingInterceptor.Asked;
            manager.DestroyInterceptor(name);
            // After destruction the same matching call is allowed and the interceptor is not
            // asked, leaving Asked at 1.
            result += "; destroyed: " + manager.CallInterceptor(Call("Test.GreetingService", "Greet")) + " asked " + CountingInterceptor.Asked;
            kernel.Dispose();
            return result;
        }

        [Fact]
        public void InterceptorIsAskedOnlyForMatchingCallsWhileItExists()
        {
            Assert.Equal("False True True asked 1; destroyed: True asked 1", Isolated.Run(InterceptorScenario));
        }
    }
}
