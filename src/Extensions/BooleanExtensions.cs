/*
 * Renders a bool as the lowercase JSON literal true or false.
 */
namespace Evrano.Common.Extensions
{
  public static class BooleanExtensions
  {
    public static string ToJsonValue(this bool value)
    {
      return value.ToString().ToLower();
    }
  }
}
