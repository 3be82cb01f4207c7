using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SelreRa.utils;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using log4net.Config;
using log4net;
using static SelreRa.Securty.CAPI;

namespace SelreRa{
    public partial class SelreRaChecker{

        private StringBuilder GetCertName(Securty.CAPI.CRYPTOAPI_BLOB cert)
        {
            StringBuilder certNameString = null;
            try
            {
                uint encodingType = 0x00010001;
                uint dwType = 0x12000003;
                // The first call passes a null buffer and zero length, so it only returns the
                // buffer size needed, counting the terminating null. The second call fills the
                // buffer of that size.
                uint size = CAPISafe.CertNameToStr(encodingType, ref cert, dwType, null, 0);
                if (size == 0)
                {
                    Log.Error("Ошибка при получении DN сертификата.");
                }
                certNameString = new StringBuilder((int)size);
                size = CAPISafe.CertNameToStr(encodingType, ref cert, dwType, certNameString, size);
                Log.Info($"Значение DN у найденного сертификата: {certNameString}");
            }
            catch(Exception ex)
            {
                Log.Error($"Ошибка при получении DN из сертификата.", ex);
            }
            // Returns null if an exception is thrown before the builder is created.
            return certNameString;
        }



        private static void BuildUnsignedAttributesBlockJson(SignerInfo info, dynamic signJson)
        {
            dynamic unsignedAttributes = new JArray();
            foreach (var item in info.UnsignedAttributes.Cast<CryptographicAttributeObject>().Select(item => SetAttributeJson(item)))
            {
                unsignedAttributes.Add(item);
            }

            // The unsigned_attributes key is left out entirely when there are no attributes.
            if (unsignedAttributes.HasValues)
            {
                signJson.unsigned_attributes = unsignedAttributes;
            }
        }

        private static void BuildSignedAttributeBlockJson(SignerInfo info, dynamic signJson)
        {
            if (info.SignedAttributes.Count <= 0)
                return;

            signJson.signed_attributes = new JArray();

            foreach (var item in info.SignedAttributes.Cast<CryptographicAttributeObject>().Select(item => SetAttributeJson(item)))
            {
                // Signed entries store the inner attribute object, while unsigned entries store
                // the whole wrapper.
                signJson.signed_attributes.Add(item.attribute);
            }
        }

        private static dynamic SetAttributeJson(CryptographicAttributeObject item)
        {
            dynamic attribute = new JObject();

            // Only the first value of each attribute is converted. Any further values are ignored.
            var attStr = SelreRaParser.AttributeToString(item.Oid.Value, item.Values[0].RawData);

            attribute.attribute = new JObject();
            attribute.attribute.name = attStr.Key;

            if (!attStr.Value.HasValues)
                return attribute;
            
            try
            {
                // A value token that has children is used as it is. If its text is only
                // whitespace, the attribute keeps just its name.
                if (attStr.Value[Value].Any())
                {
                    if (!string.IsNullOrWhiteSpace(attStr.Value[Value].ToString().Trim()))
                        attribute.attribute.value = attStr.Value[Value];

                    return attribute;
                }
            }
            catch (Exception x)
            {
                Log.Error(x);
                Log.Error(attStr.Value);
            }

            // Reached when the value has no children or reading it threw. The OID is added so the
            // attribute can still be identified.
            var actionHelpStr = attStr.Value[Value].ToString();
            attribute.attribute.oid = item.Oid.Value;

            if (actionHelpStr.Contains(";"))
            {
                attribute.attribute.value = new JArray();

                foreach (var itemArray in actionHelpStr.Split(';').Where(itemArray => !string.IsNullOrWhiteSpace(itemArray.Trim())))
                {
                    // AddFirst reverses the order and blank parts are dropped, so "a; ;b;c"
                    // becomes ["c","b","a"].
                    attribute.attribute.value.AddFirst(itemArray.Trim());
                }
            }
            else
            {
                attribute.attribute.value = actionHelpStr;
            }

            return attribute;
        }
        public dynamic JsonCertStatus(X509Certificate2 cert)
        {
            var chain = GetVerifyChain();
            // If building fails and the certificate refresh succeeds, the chain is built one more
            // time. The chain's status is reported whatever that second build returns.
            if (!chain.Build(cert))
            {
                if (SelreRaUtils.UpdateCert(cert))
                {
                    chain.Build(cert);
                }
            }
            return JsonCertStatusWithChain(cert, chain);
        }
    }
}
