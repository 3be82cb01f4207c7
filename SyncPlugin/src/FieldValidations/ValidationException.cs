using System;

namespace SyncPlugin.FieldValidations
{
    /// <summary>
    /// Carries a message only, with no inner exception.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message) { }
    }
}
