/*
 * Convenience wrappers that format a message with string.Format and pass it to the matching ILog
 * method with no exception. A helper also shortens a log name.
 */
namespace velneNex.Umbrella.Logging
{
	public static class LogExtensions
	{

		#region : IsDebugEnabled :

		/// <summary>
		/// Non-string messages reach ILog unchanged, leaving their rendering to the loggers.
		/// </summary>
		public static void DebugFormat(this ILog log, object message)
		{
			log.Debug(message, null);
		}

		public static void DebugFormat(this ILog log, string format, object arg0)
		{
			// Formatting runs on every call, even when no logger accepts Debug, and a malformed
			// format string throws FormatException from here.
			log.Debug(string.Format(format, arg0), null);
		}

		public static void DebugFormat(this ILog log, string format, object arg0, object arg1)
		{
			log.Debug(string.Format(format, arg0, arg1), null);
		}

		public static void DebugFormat(this ILog log, string format, object arg0, object arg1, object arg2)
		{
			log.Debug(string.Format(format, arg0, arg1, arg2), null);
		}

		public static void DebugFormat(this ILog log, string format, params object[] args)
		{
			// A null args array makes string.Format throw ArgumentNullException, and a format
			// index beyond args.Length throws FormatException.
			log.Debug(string.Format(format, args), null);
		}

		#endregion

		#region : IsInfoEnabled :

		public static void InfoFormat(this ILog log, object message)
		{
			log.Info(message, null);
		}

		public static void InfoFormat(this ILog log, string format, object arg0)
		{
			log.Info(string.Format(format, arg0), null);
		}

		public static void InfoFormat(this ILog log, string format, object arg0, object arg1)
		{
			log.Info(string.Format(format, arg0, arg1), null);
		}

		public static void InfoFormat(this ILog log, string format, object arg0, object arg1, object arg2)
		{
			log.Info(string.Format(format, arg0, arg1, arg2), null);
		}

		public static void InfoFormat(this ILog log, string format, params object[] args)
		{
			log.Info(string.Format(format, args), null);
		}

		#endregion

		#region : IsWarnEnabled :

		public static void WarnFormat(this ILog log, object message)
		{
			log.Warn(message, null);
		}

		public static void WarnFormat(this ILog log, string format, object arg0)
		{
			log.Warn(string.Format(format, arg0), null);
		}

		public static void WarnFormat(this ILog log, string format, object arg0, object arg1)
		{
			log.Warn(string.Format(format, arg0, arg1), null);
		}

		public static void WarnFormat(this ILog log, string format, object arg0, object arg1, object arg2)
		{
			log.Warn(string.Format(format, arg0, arg1, arg2), null);
		}

		public static void WarnFormat(this ILog log, string format, params object[] args)
		{
			log.Warn(string.Format(format, args), null);
		}

		#endregion

		#region : IsErrorEnabled :

		public static void ErrorFormat(this ILog log, object message)
		{
			log.Error(message, null);
		}

		public static void ErrorFormat(this ILog log, string format, object arg0)
		{
			log.Error(string.Format(format, arg0), null);
		}

		public static void ErrorFormat(this ILog log, string format, object arg0, object arg1)
		{
			log.Error(string.Format(format, arg0, arg1), null);
		}

		public static void ErrorFormat(this ILog log, string format, object arg0, object arg1, object arg2)
		{
			log.Error(string.Format(format, arg0, arg1, arg2), null);
		}

		public static void ErrorFormat(this ILog log, string format, params object[] args)
		{
			// These helpers always pass a null exception; attaching one needs ILog.Error itself.
			log.Error(string.Format(format, args), null);
		}

		#endregion


		public static string GetShortName(this ILog log)
		{
			// LastIndexOf gives -1 when there is no dot, so the whole name is returned; "A.B.Foo"
			// gives "Foo".
			return log.Name.Substring(log.Name.LastIndexOf('.') + 1);
		}


	}
}
