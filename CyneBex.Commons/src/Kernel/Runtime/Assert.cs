/*
 * Runtime checks that each throw a plain System.Exception carrying the failure message when the
 * condition fails. Every check is routed through IsTrue.
 */
using System;

namespace CyneBex.Kernel.Runtime {
	public sealed class Assert {
		public static void IsFalse(bool condition, string failureMessage) {
			IsTrue(!condition, failureMessage);
		} // eof [] IsFalse

		public static void IsTrue(bool condition, string failureMessage) {
			if (!condition) {
				throw new Exception(failureMessage);
			} // if
		} // eof [] IsTrue

		public static void IsNull(object obj, string failureMessage) {
			IsTrue((obj == null), failureMessage);
		} // eof [] IsNull

		public static void IsNotNull(object obj, string failureMessage) {
			IsTrue(!(obj == null), failureMessage);
		} // eof [] IsNotNull

		public static void IsNullOrEmpty(string str, string failureMessage) {
			// An empty string passes just as null does; a string of only spaces fails.
			IsTrue ((str == null) || str.Equals(string.Empty), failureMessage);
		} // eof [] IsNullOrEmpty

		/// <summary>
		/// Passes only for a string of length one or more; both null and "" throw.
		/// </summary>
		public static void IsNotNullOrEmpty(string str, string failureMessage) {
			IsTrue ((str != null) && !str.Equals(string.Empty), failureMessage);
		} // eof [] IsNotNullOrEmpty
	} // eof [class] Assert
}
