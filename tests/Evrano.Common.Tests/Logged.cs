using System.Linq;
using Evrano.Common.Logging;
using log4net;
using log4net.Appender;

namespace Evrano.Common.Tests
{
  /// <summary>
  /// What was logged so far, read from the MemoryAppender of the tests' App.config.
  /// </summary>
  public static class Logged
  {
    public static string[] Lines()
    {
      Log.For("tests");
      var appender = LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().Single();
      return appender.GetEvents().Select(e => e.LoggerName + " " + e.Level + " " + e.RenderedMessage).ToArray();
    }

    public static bool Contains(string text)
    {
      return Lines().Any(line => line.Contains(text));
    }
  }
}
