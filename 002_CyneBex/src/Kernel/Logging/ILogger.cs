using System;

namespace CyneBex.Kernel.Logging {

	/// <summary>
	/// Severity rises with the value: ERROR is 10, WARNING is 9, INFO is 8 and DEBUG is 0.
	/// </summary>
	public enum ELogLevel {ERROR=10, WARNING=9, INFO=8, DEBUG=0}; 

	/// <summary>
	/// Each overload adds level, category, exception and time in that order. Every form exists both
	/// with and without messageParam.
	/// </summary>
	public interface ILogger {

		void Log(string message);

		void Log(string message, ELogLevel logLevel);

		void Log(string message, ELogLevel logLevel, string category);

		void Log(string message, ELogLevel logLevel, string category, Exception innerException);

		void Log(string message, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime);

		void Log(string message, object[] messageParam);

		void Log(string message, object[] messageParam, ELogLevel logLevel);

		void Log(string message, object[] messageParam, ELogLevel logLevel, string category);

		void Log(string message, object[] messageParam, ELogLevel logLevel, string category, Exception innerException);

		void Log(string message, object[] messageParam, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime);
	}
} // eof namespace
