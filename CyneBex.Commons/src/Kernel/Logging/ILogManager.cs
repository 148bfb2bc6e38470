/*
 * Loads logging configuration, either the default or a named file, and logs fully specified
 * messages.
 */
using System;

namespace CyneBex.Kernel.Logging {
	public interface ILogManager {

		void LoadConfiguration();
		void LoadConfiguration(string filename);
		void Log(string message, object[] messageParam, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime);

	}
} // eof namespace
