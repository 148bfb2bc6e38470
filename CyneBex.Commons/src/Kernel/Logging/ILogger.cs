using System;

namespace CyneBex.Kernel.Logging {

	/// <summary>
	/// Severity rises with the value: FATAL is 11, ERROR is 10, WARNING is 9, INFO is 8 and DEBUG is 0.
	/// WARN and INFORMATION are other names of WARNING and INFO, and NOTICE is logged as INFO.
	/// </summary>
	public enum ELogLevel {FATAL=11, ERROR=10, WARNING=9, WARN=9, NOTICE=8, INFO=8, INFORMATION=8, DEBUG=0}; 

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
