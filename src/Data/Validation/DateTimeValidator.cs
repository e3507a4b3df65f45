/*
 * Checks that a string is a date and time. It first tries the given exact formats, which default
 * to the sortable "s" pattern. Unless ValidateExactOnly is set, it then falls back to a general
 * invariant-culture parse.
 */
using System;
using System.Globalization;

namespace Evrano.Common.Data.Validation
{
  public class DateTimeValidator : ValidatorBase
  {
    readonly string[] formats;

    public DateTimeValidator()
    {
      formats = new[] {"s"};
    }

    public DateTimeValidator(string format)
    {
      formats = new[] {format};
    }

    public DateTimeValidator(string[] formats)
    {
      this.formats = formats;
    }

    public bool ValidateExactOnly { get; set; }

    public override bool Validate(string value, out string message)
    {
      message = null;
      DateTime dateTime;

      // A value with no time part fails the "s" pattern but can still pass through the fallback
      // parse.
      var valid = DateTime.TryParseExact(value, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime)
                  || !ValidateExactOnly && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
      if (!valid)
      {
        message = "'" + value + "' is not a correct DateTime value";
      }

      return valid;
    }
  }
}
