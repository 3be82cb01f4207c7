using System.Collections.Generic;

namespace SyncPlugin.FieldValidations
{
    /// <summary>
    /// Checks only an upper length bound; the bound is inclusive.
    /// </summary>
    public class StringFieldValidation : IFieldValidation
    {
        readonly int _maxLength;

        public StringFieldValidation(int maxlength)
        {
            _maxLength = maxlength;
        }
        public int GetMaxLength()
        {
            return _maxLength;
        }
        public bool Check(string key, string value, List<string> errorMsg)
        {
            // A null value throws here, because this check has no null guard, unlike the SNILS
            // check.
            if (value.Length <= _maxLength) return true;
            errorMsg.Add(string.Format("в поле '{0}' значение '{1}' превышает максимальную длину {2} символа(ов)", key, value, _maxLength));
            return false;
        }
    }
}
