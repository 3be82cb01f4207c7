using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using SyncPlugin.Enums;
using SyncPlugin.Implimentation;

namespace SyncPlugin.Wizards
{
    /// <summary>
    /// Builds an LDIF import record for a document, with every attribute value Base64-encoded.
    /// </summary>
    public class LdifCreator
    {
        private const    string DateTimeFormat = @"yyyyMMddHHmmssZ";
        private const    string DefaultDnPath = @"o=Новые_документы,dc=SKZI,dc=cryptoplusstore";
        private static readonly ILog Log = LogManager.GetLogger(typeof(LdifCreator));

        public static byte[] Create(SkziDocumentType documentType, Dictionary<string, object> parameters)
        {
            Log.Info("Выполняется создание ldif файла");
            var content = new StringBuilder();

            string company = null, numberDoc = null;

            switch (documentType)
            {
                case SkziDocumentType.StatementTraining:
                    content.AppendLine(@"objectClass: crpStatement");
                    content.AppendLine(@"objectClass: crpStatementTraining");
                    break;
                case SkziDocumentType.StatementCert:
                    content.AppendLine(@"objectClass: crpStatementCert");
                    break;
            }


            content.AppendLine("statusDoc: READY,CREATED");
            foreach (var item in parameters)
            {
                if (item.Value == null)
                    continue;

                // DateTime values become yyyyMMddHHmmssZ strings; null or empty values are
                // skipped.
                var value = item.Value is DateTime time ? time.ToString(DateTimeFormat) : item.Value?.ToString();

                if (string.IsNullOrEmpty(value))
                    continue;

                if (item.Key.Equals("company"))
                {
                    // company and numberDoc also become part of the DN, where they are escaped.
                    company = value;
                }

                if (item.Key.Equals("numberDoc"))
                {
                    numberDoc = value;
                }

                content.AppendLine(item.Key + ":: " + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
            }

            // Both inserts go at position 0, so the company entry ends up first, then the document
            // dn, then the attributes. The dn line has to come before the attributes of its
            // record.
            content.Insert(0, GetDn(company, numberDoc));
            content.Insert(0, GetCompanyObject(company));

            return Encoding.UTF8.GetBytes(content.ToString());
        }

        private static string GetDn(string company, string numberDoc)
        {
            var root = DefaultDnPath;
            if (company != null)
            {
                root = "o=" + LdapInteraction.EscapeDnValue(company) + "," + root;
            }

            // numberDoc is added even when it is null, which gives "numberDoc=,".
            root = "numberDoc=" + LdapInteraction.EscapeDnValue(numberDoc) + "," + root;

            return "dn:: " + Convert.ToBase64String(Encoding.UTF8.GetBytes(root)) + "\r\n";
        }

        private static string GetCompanyObject(string company)
        {
            // The container entry is written only when a company is given. It is followed by a
            // blank line that separates it from the next LDIF record.
            if (company == null)
                return string.Empty;

            var root = @"o=" + LdapInteraction.EscapeDnValue(company) + ",o=Новые_документы,dc=SKZI,dc=cryptoplusstore";

            return "dn:: " + Convert.ToBase64String(Encoding.UTF8.GetBytes(root)) + "\r\n" +
                   @"objectClass: crpContainer" + "\r\n" +
                   "o:: " + Convert.ToBase64String(Encoding.UTF8.GetBytes(company)) + "\r\n" + "\r\n";
        }
    }
}
