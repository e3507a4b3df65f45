/*
 * Collects validation error text from several checks in one buffer, then reports success through
 * GetStatus or raises a single ValidationException with all of the text through Throw.
 */
using System;
using System.Text;

namespace Evrano.Common.Data.Validation
{
    public class ValidationVisitor
    {
        private readonly StringBuilder errorContainer = new StringBuilder();

        public void AppendError( string value )
        {
            // Messages are appended with no separator, so callers add their own spacing or line
            // breaks.
            errorContainer.Append( value );
        }

        public void AppendError( Exception error )
        {
            AppendError( error.Message );
        }

        public void Throw()
        {
            // With nothing appended, Throw returns normally.
            if( errorContainer.Length > 0 )
                throw new ValidationException( errorContainer.ToString() );
        }

        public bool GetStatus()
        {
            return errorContainer.Length == 0;
        }
    }
}
