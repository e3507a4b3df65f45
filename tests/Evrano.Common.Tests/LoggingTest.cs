/*
 * Tests the Log wrapper over log4net, timing helpers, reflection-based method logging and
 * AssertUtils by reading back what the memory appender captured through Logged. The appender keeps
 * events from every test, so each test logs under its own logger name, such as l16 or l17, and
 * filters on it. WithTimeMeasureDef is static, so the test that turns it on restores it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evrano.Common.Dev;
using Evrano.Common.Extensions;
using Evrano.Common.Logging;
using Xunit;

namespace Evrano.Common.Tests
{
  public class LoggingTest
  {
    /// <summary>
    /// The body is empty because only the parameter names count and name are read by reflection.
    /// </summary>
    private static void Sample(int count, string name)
    {
    }

    [Fact]
    public void LogWritesThroughLog4Net()
    {
      Log log = Log.For("l16");
      log.Debug("debug one");
      log.InfoFormat("info {0}", 2);
      log.Warn("warn three", new Exception("x"));
      log.ErrorFormat("error {0}", 4);
      log.Fatal("fatal five");
      Assert.True(Log.IsDebugEnabled && Log.IsInfoEnabled && Log.IsWarnEnabled && Log.IsErrorEnabled && Log.IsFatalEnabled);
      // Filtering on the "l16 " prefix ignores lines from other tests sharing the appender.
      Assert.Equal(new[] { "l16 DEBUG debug one", "l16 INFO info 2", "l16 WARN warn three", "l16 ERROR error 4", "l16 FATAL fatal five" },
        Logged.Lines().Where(line => line.StartsWith("l16 ")));

      Log.For(typeof(LoggingTest)).Info("by type");
      Log.For<LoggingTest>().Info("by generic type");
      Assert.True(Logged.Contains("Evrano.Common.Tests.LoggingTest INFO by type"));
      Assert.True(Logged.Contains("Evrano.Common.Tests.LoggingTest INFO by generic type"));

      // The property is attached to later events and read back with LookupProperty.
      Log.AddContextProperty("l16user", "ann");
      log.Info("with context");
      Assert.Equal("ann", Logged.Events().Last(e => e.RenderedMessage == "with context").LookupProperty("l16user"));

      int runs = 0;
      // The action always runs, but a timing line is logged only while WithTimeMeasureDef is true.
      log.TimeMeasureOf("untimed", () => runs++);
      Log.WithTimeMeasureDef = true;
      log.TimeMeasureOf("timed", () => runs++);
      // Reset so that other tests see the default again.
      Log.WithTimeMeasureDef = false;
      Assert.Equal(2, runs);
      Assert.False(Logged.Contains("l16 INFO untimed"));
      Assert.Contains(Logged.Lines(), line => line.StartsWith("l16 INFO timed method:") && line.EndsWith(" ms"));
    }

    [Fact]
    public void TimeMeasureAndMethodLogging()
    {
      using (new TimeMeasure(Log.For("l17"), "slept "))
        Thread.Sleep(30);
      // Split index 3 is the number after "l17 INFO slept". The 20 ms floor for a 30 ms sleep
      // allows for timer imprecision.
      Assert.Contains(Logged.Lines(), line => line.StartsWith("l17 INFO slept ") && int.Parse(line.Split(' ')[3]) >= 20);

      MethodBase method = typeof(LoggingTest).GetMethod("Sample", BindingFlags.NonPublic | BindingFlags.Static);
      // LogResult returns its argument unchanged and logs at DEBUG. The optional suffix follows
      // the method name.
      Assert.Equal(5, method.LogResult(5));
      method.LogResult("x", " (cached)");
      Assert.True(Logged.Contains("LoggingTest DEBUG Method Sample returns: 5"));
      Assert.True(Logged.Contains("LoggingTest DEBUG Method Sample (cached) returns: x"));

      // Logs under the declaring type's full name plus the method name, when the using block ends.
      using (method.NewTimeMeasure("sample took "))
      {
      }
      Assert.True(Logged.Contains("Evrano.Common.Tests.LoggingTest.Sample INFO sample took "));

      method.LogInputValues(3, "a<b");
      Assert.True(Logged.Contains("LoggingTest INFO Call to Sample"));
      Assert.True(Logged.Contains("LoggingTest DEBUG Parameters: \n\tcount: 3\n\tname: a<b"));

      // Values are paired with parameter names in order and written as XML attributes, so "<"
      // becomes "&lt;". A null value renders as empty in the custom format.
      Assert.Equal("<param ParameterName=\"count\" ParameterValue=\"3\" /><param ParameterName=\"name\" ParameterValue=\"a&lt;b\" />",
        method.GetParamValuesString(3, "a<b"));
      Assert.Equal("count=;", method.GetParamValuesString("{0}={1};", false, new object[] { null }));
    }

    [Fact]
    public void AssertUtilsThrowOnBadArguments()
    {
      AssertUtils.NotNull(1, "one");
      // Assert.Throws matches the exact type, so NotNull throws ArgumentNullException and logs an
      // ERROR first.
      Assert.Equal("two", Assert.Throws<ArgumentNullException>(() => AssertUtils.NotNull(null, "two")).ParamName);
      Assert.True(Logged.Contains("AssertUtils ERROR Argument 'two' can not be null."));

      AssertUtils.NotEmpty("a", "three");
      Assert.Equal("three", Assert.Throws<ArgumentException>(() => AssertUtils.NotEmpty("", "three")).ParamName);
      // A null string gets the same exact ArgumentException type as an empty one.
      Assert.Throws<ArgumentException>(() => AssertUtils.NotEmpty(null, "three"));

      AssertUtils.Check(true, "never", "four");
      ArgumentException check = Assert.Throws<ArgumentException>(() => AssertUtils.Check(false, "must hold", "four"));
      // ArgumentException adds the parameter name to its message, so only the start is checked.
      Assert.StartsWith("must hold", check.Message);
    }
  }
}
