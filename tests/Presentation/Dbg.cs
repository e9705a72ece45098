using System.Diagnostics; using System.Linq; using velneNex.Umbrella.Logging; using velneNex.Umbrella.Logging.Default;
public static class Dbg { public static void On() { Trace.Listeners.Add(new TextWriterTraceListener(System.Console.Out)); var l = LogManager.Repository.Loggers.OfType<DebuggerLogger>().Single(); l.LogLevel = LogLevel.Debug; LogManager.RefreshLogLevel(); } }
