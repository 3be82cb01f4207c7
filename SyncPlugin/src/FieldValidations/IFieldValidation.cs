using System.Collections.Generic;

namespace SyncPlugin.FieldValidations
{
    public interface IFieldValidation
    {
        /// <summary>
        /// Returns false and appends a message to errorMsg on failure, so errors from several
        /// fields can build up in one list.
        /// </summary>
        bool Check(string key, string value, List<string> errorMsg);
    }
}
