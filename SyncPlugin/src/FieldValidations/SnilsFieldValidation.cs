using System.Linq;
namespace SyncPlugin.FieldValidations
{
    public class SnilsFieldValidation : IFieldValidation
    {
        public bool Check(string key, string value, System.Collections.Generic.List<string> errorMsg)
        {
            // Blank or whitespace-only input counts as valid, so the field is optional; a required
            // check must come from elsewhere.
            if (string.IsNullOrWhiteSpace(value)) return true;
            // Dashes and spaces are dropped before the length check, so formatted ("XXX-XXX-XXX YY")
            // and bare input both reduce to the same 11 characters.
            var snils = value.Replace("-", "").Replace(" ", "");
            if (snils.Length != 11)
            {
                errorMsg.Add("в поле '" + key + "' значение '" + value + "' должно содержать 11 символов");
                return false;
            }
            if (snils.Any(t => !char.IsDigit(t)))
            {
                errorMsg.Add("в поле '" + key + "' в значении '" + value + "' найден нецифровой символ");
                return false;
            }
            // The last two digits hold the checksum of the first nine. The length and digit checks
            // above must run first, or Substring and int.Parse would throw.
            if (int.Parse(snils.Substring(9)) != CalcSnilsChecksum(snils))
            {
                errorMsg.Add("в поле '" + key + "' значение '" + value + "' содержит некорректное контрольное число");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Weights run from 9 down to 1 over the first nine digits. Example: "112233445" gives sum
        /// 95, checksum 95. A sum of 101 gives 0, and a sum of exactly 100 also gives 0.
        /// </summary>
        private int CalcSnilsChecksum(string snils)
        {
            var sum = 0;
            for (var i = 0; i < 9; i++)
                sum += CharToInt(snils[i])*(9 - i);
            if (sum > 100) sum %= 101;
            return sum%100;
        }
        private static int CharToInt(char ch)
        {
            // The caller has already checked that the character is an ASCII digit, so subtracting
            // 48 maps '0'..'9' to 0..9.
            return ch - 48;
        }
    }
}
