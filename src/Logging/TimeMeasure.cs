/*
 * A stopwatch that starts when constructed. When disposed, it stops and logs at Info level the
 * description followed directly by the elapsed milliseconds. With a null log it never starts and
 * disposal does nothing.
 */
using System;
using System.Diagnostics;

namespace Evrano.Common.Logging
{
  public class TimeMeasure : Stopwatch, IDisposable
  {
    private readonly Log log;
    private readonly string description;

    public TimeMeasure(Log log, string description)
    {
      if (log == null) return;
      this.description = description;
      this.log = log;
      Start();
    }

    #region IDisposable Members

    public void Dispose()
    {
      if (log == null) return;

      if (IsRunning) Stop();
      log.Info(description + ElapsedMilliseconds + " ms");
    }

    #endregion
  }
}
