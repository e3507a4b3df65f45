/*
 * Accepts a string only if it parses as a 32-bit integer in the current culture; otherwise it
 * returns a message that names the value.
 */
namespace Evrano.Common.Data.Validation
{
  public class IntValidator : ValidatorBase
  {
    public override bool Validate(string value, out string message)
    {
      int i;
      if (int.TryParse(value, out i))
      {
        message = null;
        return true;
      }
      message = "'" + value + "' is not a valid integer value";
      return false;
    }
  }
}
