/*
 * Exception thrown when a validator rejects a value, carrying that validator's message.
 */
using System;

namespace Evrano.Common.Data.Validation
{
  public class ValidationException : Exception
  {
    public ValidationException()
    {
    }

    public ValidationException(string message) : base(message)
    {
    }
  }
}
