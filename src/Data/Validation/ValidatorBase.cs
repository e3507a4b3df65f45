/*
 * Validators implement the check that returns a message. The one-argument Validate turns a failed
 * check into a ValidationException with that message.
 */
namespace Evrano.Common.Data.Validation
{
  public abstract class ValidatorBase
  {
    public abstract bool Validate(string value, out string message);

    public virtual void Validate(string value)
    {
      string message;
      if (!Validate(value, out message)) throw new ValidationException(message);
    }
  }
}
