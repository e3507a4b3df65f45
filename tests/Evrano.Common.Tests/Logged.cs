using System.Linq;
using Evrano.Common.Logging;
using log4net;
using log4net.Appender;
using log4net.Core;

namespace Evrano.Common.Tests
{
  /// <summary>
  /// What was logged so far, read from the MemoryAppender of the tests' App.config.
  /// </summary>
  public static class Logged
  {
    public static LoggingEvent[] Events()
    {
      Log.For("tests");
      return LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().Single().GetEvents();
    }

    public static string[] Lines()
    {
      return Events().Select(e => e.LoggerName + " " + e.Level + " " + e.RenderedMessage).ToArray();
    }

    public static bool Contains(string text)
    {
      return Lines().Any(line => line.Contains(text));
    }
  }
}
