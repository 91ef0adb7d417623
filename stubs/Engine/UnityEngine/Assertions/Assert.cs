// Stand-in for UnityEngine.Assertions.Assert (Unity engine assertions): a failed one throws AssertionException
// (raiseExceptions true, as in a development player).
using System;

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions = true;

		private static void Fail(string message, string userMessage)
		{
			string text = userMessage != null ? message + "\n" + userMessage : message;
			if (raiseExceptions)
				throw new AssertionException(text, userMessage);
			Debug.LogError(text);
		}

		public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
		public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
		public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
		public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
		public static void IsNull(object value) { IsNull(value, null); }
		public static void IsNull(object value, string message) { if (!(value == null || (value is Object o && o == null))) Fail("Value was not Null", message); }
		public static void IsNotNull(object value) { IsNotNull(value, null); }
		public static void IsNotNull(object value, string message) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", message); }
		public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
		public static void AreEqual<T>(T expected, T actual, string message) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
		public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
		public static void AreNotEqual<T>(T expected, T actual, string message) { if (Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message); }
	}

	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage)
			: base(message)
		{
		}
	}
}
