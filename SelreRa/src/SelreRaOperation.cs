using System.ComponentModel;
using System.Linq;

namespace SelreRa
{
    public static class SelreRaOperation
    {
        /// <summary>
        /// Exact, case-sensitive match on the member name. A null or unknown name returns
        /// default(SelreRaOperationEnum), value 0.
        /// </summary>
        public static SelreRaOperationEnum FromString(string operationName)
        {
            var operations = SelreRaOperationEnum.GetValues(typeof(SelreRaOperationEnum)).OfType<SelreRaOperationEnum>();
            return operations.Select(p => new
            {
                oper = p,
                name = SelreRaOperationEnum.GetName(typeof(SelreRaOperationEnum),p)
            }).Where(p => p.name!=null && p.name.Equals(operationName)).Select(p=>p.oper).FirstOrDefault();
        }

        public static string GetDescription(SelreRaOperationEnum oper)
        {
            // Every member needs a DescriptionAttribute. A missing attribute or an undefined value
            // throws.
            var member = typeof(SelreRaOperationEnum).GetMember(oper.ToString());
            var attributes = member[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            return ((DescriptionAttribute)attributes[0]).Description;
        }
    }
}
