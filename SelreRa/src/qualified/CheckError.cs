using System;
using System.Security.Cryptography.X509Certificates;
using SelreRa.Annotations;
using log4net;

namespace SelreRa.qualified
{
    /// <summary>
    /// One failed check on a certificate, with its category, check type, object type and code.
    /// </summary>
    internal class CheckError
    {
        public CheckError(Check check, ObjectType ot, string text)
        {
            Category = check.GetCategory();
            Type = CheckType.Name;
            // The check kind is given a leading "0", so kind 5 gives code "05".
            Code = "0" + (int)check.GetKind();
            Text = text;
            ObjectType = ot;
            Description = check.GetDescription();
        }

        public CheckError(CheckCategory category, CheckType type, ObjectType objectType, string code, string text)
        {
            Category = category;
            Type = type;
            Code = code;
            Text = text;
            ObjectType = objectType;
        }

        public CheckCategory Category { get; set; }

        public CheckType Type { get; set; }

        public ObjectType ObjectType { get; set; }

        public string Code { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }

        public string GetErrorCode()
        {
            // Category, type and object type numbers are joined in front of Code; 1, 2, 0 and "05"
            // give "12005".
            return ((int)Category).ToString() + ((int)Type).ToString() + ((int)ObjectType).ToString() + Code;
        }

        public string GetErrorType()
        {
            switch (Type)
            {
                case CheckType.Tsl:
                    return "издателя по списку аккредитованных УЦ";
                case CheckType.Field:
                    return "полей сертификата";
                case CheckType.Name:
                    return "имени " + QualifiedChecker.NameOwner(ObjectType);
                case CheckType.Extension:
                    return "расширений сертификата";
            }

            // A type with no case gets an empty text.
            return "";
        }

        public override string ToString()
        {
            return string.Format("Проверка {0} : {1}", GetErrorType(), Text);
        }
    }
}
