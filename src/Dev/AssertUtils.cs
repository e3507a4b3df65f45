/*
 * Argument guards that throw ArgumentNullException or ArgumentException when a check fails.
 * NotNull and NotEmpty first log an error to the AssertUtils logger, while Check throws without
 * logging.
 */
using System;
using Evrano.Common.Logging;

namespace Evrano.Common.Dev
{
  public static class AssertUtils
  {
    private static readonly Log logger = Log.For("AssertUtils");

    public static void NotNull(object argument, string argumentName)
    {
      if (argument == null)
      {
        logger.Error("Argument '" + argumentName + "' can not be null. ");
        throw new ArgumentNullException(argumentName);
      }
    }

    public static void NotEmpty(string argument, string argumentName)
    {
      // An empty string fails the same way as null.
      if (string.IsNullOrEmpty(argument))
      {
        logger.Error("Argument '" + argumentName + "' can not be null or empty string.");
        throw new ArgumentException("Argument can not be null or empty string.", argumentName);
      }
    }

    public static void Check(bool expression, string message, string argumentName)
    {
      if (!expression)
      {
        throw new ArgumentException(message, argumentName);
      }
    }
  }
}
