/*
 * Logging helpers keyed by a reflected method. They log a return value, log a call with its
 * parameter values, or time a block through a TimeMeasure. Loggers are named after the declaring
 * type, or after type plus method for timing. Parameter values are paired with parameter names by
 * position.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Text;
using Evrano.Common.Logging;

namespace Evrano.Common.Extensions
{
  public static class MethodInfoEx
  {
    public static T LogResult<T>(this MethodBase method, T value)
    {
      return LogResult(method, value, null);
    }

    public static T LogResult<T>(this MethodBase method, T value, string prepend)
    {
      var log = Log.For(method.DeclaringType.Name);
      // prepend is written straight after the method name, and a null prepend adds nothing.
      log.Debug("Method " + method.Name + prepend.OrEmpty() + " returns: " + value);
      return value;
    }

    public static TimeMeasure NewTimeMeasure(this MethodBase method, string descr)
    {
      var log = Log.For(method.DeclaringType.FullName + "." + method.Name);
      return new TimeMeasure(log, descr);
    }

    public static void LogInputValues(this MethodBase method, params object[] arguments)
    {
      var log = Log.For(method.DeclaringType.Name);
      log.Info("Call to " + method.Name);

      if (Log.IsDebugEnabled)
      {
        log.Debug("Parameters: " + GetParamValuesString(method, "\n\t{0}: {1}", false, arguments));
      }
    }

    public static string GetParamValuesString(this MethodBase method, string formatString, bool escapeXml, params object[] arguments)
    {
      var result = new StringBuilder();
      var parameterInfos = method.GetParameters();
      // Only as many pairs as the shorter of the parameter list and the argument list are written,
      // so extra arguments or missing ones are dropped.
      int minLength = System.Math.Min(parameterInfos.Length, arguments.Length);
      for (int i = 0; i < minLength; i++)
      {
        var param = parameterInfos[i];
        // A null argument formats as an empty value. With escapeXml set, each value goes through
        // SecurityElement.Escape so it can sit inside an XML attribute.
        result.Append(string.Format(formatString,
          param.Name,
          arguments[i] == null ? null : (escapeXml ? SecurityElement.Escape(arguments[i].ToString()) : arguments[i].ToString())
        ));
      }

      return result.ToString();
    }


    public static string GetParamValuesString(this MethodBase method, params object[] arguments)
    {
      return method.GetParamValuesString("<param ParameterName=\"{0}\" ParameterValue=\"{1}\" />", true, arguments);
    }
  }
}
