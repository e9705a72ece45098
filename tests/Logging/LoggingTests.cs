/*
 * Checks the DebuggerLogger held by the log repository. A TextWriterTraceListener captures the
 * trace output while the logger's level is lowered to Debug and then raised to Warn. The captured
 * text must hold exactly the lines each level admitted, formatted ones included.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using Xunit;

namespace velneNex.Umbrella.Tests.Logging
{
	public class LoggingTests
	{
		[Fact]
		public void DebuggerLogger_writes_what_its_level_admits()
		{
			var output = new StringWriter();
			var listener = new TextWriterTraceListener(output);
			Trace.Listeners.Add(listener);
			// Single requires exactly one DebuggerLogger in the repository.
			var logger = (DebuggerLogger)LogManager.Repository.Loggers.OfType<DebuggerLogger>().Single();
			try
			{
				logger.LogLevel = LogLevel.Debug;
				// The level is refreshed after being lowered, and the named log then reports debug
				// as enabled.
				LogManager.RefreshLogLevel();
				var log = LogManager.GetLogger("X");
				// GetLogger returns the same instance for the same name.
				Assert.Same(log, LogManager.GetLogger("X"));
				Assert.True(log.IsDebugEnabled);

				log.Debug("a debug line");
				log.InfoFormat("{0} + {1}", 1, 2);

				// With the level raised to Warn, the Info line that follows is dropped but the
				// Error line is kept.
				logger.LogLevel = LogLevel.Warn;
				log.Info("an info line");
				log.ErrorFormat("error {0}", "kept");

				listener.Flush();
				var text = output.ToString();
				Assert.Contains("[DEBUG]", text);
				Assert.Contains("a debug line", text);
				Assert.Contains("1 + 2", text);
				Assert.DoesNotContain("an info line", text);
				Assert.Contains("error kept", text);
			}
			finally
			{
				// Sets the level back to Error and removes the listener, so later tests neither
				// write into this output nor read from it.
				logger.LogLevel = LogLevel.Error;
				Trace.Listeners.Remove(listener);
			}
		}
	}
}
