// Stand-in for UnityEngine.Debug: Log/LogWarning to standard output, LogError/LogException to standard error, one line each.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		private static readonly object gate = new object();

		private static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		private static void Out(string line)
		{
			lock (gate)
			{
				Console.Out.WriteLine(line);
			}
		}

		private static void Err(string line)
		{
			lock (gate)
			{
				Console.Out.Flush();
				Console.Error.WriteLine(line);
			}
		}

		public static void Log(object message)
		{
			Out(Text(message));
		}

		/// <summary>
		/// The context is ignored, unlike Unity, which uses it to highlight the object in the
		/// editor.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Out(Text(message));
		}

		public static void LogFormat(string format, params object[] args)
		{
			Out(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Out("Warning: " + Text(message));
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Err(Text(message));
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Exception e = exception;
			while (e is System.Reflection.TargetInvocationException && e.InnerException != null)
			{
				e = e.InnerException;
			}
			string at = string.Empty;
			StackFrame[] frames = new StackTrace(e, true).GetFrames();
			if (frames != null && frames.Length > 0 && frames[0].GetMethod() != null)
			{
				var m = frames[0].GetMethod();
				string file = frames[0].GetFileName();
				at = " (at " + (m.DeclaringType == null ? string.Empty : m.DeclaringType.FullName + ".") + m.Name
					+ (file == null ? string.Empty : " " + System.IO.Path.GetFileName(file) + ":" + frames[0].GetFileLineNumber()) + ")";
			}
			Err(e.GetType().FullName + ": " + e.Message + at);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		/// <summary>
		/// Does nothing here, unlike Unity, which pauses the editor at this call.
		/// </summary>
		public static void Break()
		{
		}

		/// <summary>
		/// Draws nothing, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}
	}
}
