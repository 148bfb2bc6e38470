using System;
using System.Threading;

using CyneBex.Kernel.Aop;
using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Service;

namespace CyneBex.TestService
{
	public interface IGreeting
	{
		string Greet(string name);
		int GetCount();
	}

	/// <summary>
	/// Built with a constructor attribute, a typed attribute (m_Count) and the kernel's logger.
	/// </summary>
	public class GreetingService : IService, IGreeting
	{
		private string m_Greeting;
		private int m_Count;
		private ILogger m_Logger;

		public GreetingService(string greeting)
		{
			m_Greeting = greeting;
		}

		public string Greet(string name) { return m_Greeting + " " + name; }
		public int GetCount() { return m_Count; }

		public void Create()
		{
			m_Logger.Log("GreetingService created: {0} x{1} in {2}", new object[] { m_Greeting, m_Count, AppDomain.CurrentDomain.FriendlyName });
			AppDomain.CurrentDomain.DomainUnload += delegate { m_Logger.Log("GreetingService domain unloaded", new object[0]); };
		}
		public void Start() { m_Logger.Log("GreetingService started", new object[0]); }
		public void Stop() { m_Logger.Log("GreetingService stopped", new object[0]); }
		public void Destroy() { m_Logger.Log("GreetingService destroyed", new object[0]); }
	}

	/// <summary>
	/// Requires the greeting service, and logs each change of its answers while it runs.
	/// </summary>
	public class DependentService : IService
	{
		private IGreeting m_Greeting;
		private ILogger m_Logger;
		private volatile bool m_IsRunning;

		private void Poll()
		{
			string last = null;
			while (m_IsRunning)
			{
				string current = "Greeting: '" + m_Greeting.Greet("world") + "', count: " + m_Greeting.GetCount();
				if (current != last) m_Logger.Log(current, new object[0]);
				last = current;
				Thread.Sleep(200);
			}
		}

		public void Create() { }
		public void Start()
		{
			m_Logger.Log("DependentService started", new object[0]);
			m_IsRunning = true;
			new Thread(Poll).Start();
		}
		public void Stop()
		{
			m_IsRunning = false;
			m_Logger.Log("DependentService stopped", new object[0]);
		}
		public void Destroy() { m_Logger.Log("DependentService destroyed", new object[0]); }
	}

	/// <summary>
	/// Vetoes every call that its filters let through to it.
	/// </summary>
	public class VetoInterceptor : IInterceptor
	{
		public bool Interception(Invocation invocation) { return false; }
	}
}
