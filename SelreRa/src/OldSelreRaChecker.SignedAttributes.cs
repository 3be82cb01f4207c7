using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace SelreRa
{
    internal partial class OldSelreRaChecker
    {
        private static void BuildSignedAttributeBlockJson(SignerInfo info,
            dynamic signJson)
        {
            // With no signed attributes, signed_attributes is never created on signJson.
            if (info.SignedAttributes.Count <= 0)
                return;
            signJson.signed_attributes = new JArray();

            foreach (
                var json in
                    info.SignedAttributes.Cast<CryptographicAttributeObject>()
                        .Select(item => SetAttributeJson(item)))
            {
                signJson.signed_attributes.Add(json.attribute);
            }
        }

        private static dynamic SetAttributeJson(CryptographicAttributeObject item)
        {
            dynamic tempContentJson = new JObject();
            // Only the first value of a multi-valued attribute is converted.
            var contentValue = SelreRaParser.AttributeToString(item.Oid.Value, item.Values[0].RawData);
            tempContentJson.attribute = new JObject();
            tempContentJson.attribute.name = contentValue.Key;

            // With no values, the attribute carries only its name, with no oid and no value.
            if (!contentValue.Value.HasValues)
                return tempContentJson;
            string tempValue;
            try
            {
                // A value with child tokens is returned as it is, without an oid and without
                // splitting; it is left out entirely if its text is blank.
                if (contentValue.Value[Value].Any())
                {

                    if (!string.IsNullOrWhiteSpace(contentValue.Value[Value].ToString().Trim()))
                        tempContentJson.attribute.value = contentValue.Value[Value];
                    return tempContentJson;
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the value falls through to the string
                // handling below.
                Log.Error(ex);
                Log.Error(contentValue.Value);
            }
            tempValue = contentValue.Value[Value].ToString();
            tempContentJson.attribute.oid = item.Oid.Value;

            if (tempValue.Contains(";"))
            {
                tempContentJson.attribute.value = new JArray();
                foreach (
                    var itemArray in
                        tempValue.Split(';').Where(itemArray => !string.IsNullOrWhiteSpace(itemArray.Trim())))
                {
                    // AddFirst prepends, so the parts end up in reverse order: "a; b;" becomes
                    // ["b", "a"], with empty pieces dropped.
                    tempContentJson.attribute.value.AddFirst(itemArray.Trim());
                }
            }
            else
            {
                tempContentJson.attribute.value = tempValue;
            }
            return tempContentJson;
        }
        public object JsonCertStatus(X509Certificate2 cert)
        {
            var chain = GetVerifyChain();
            // The result of Build is ignored, and the status is reported from the chain's own
            // state.
            chain.Build(cert);

            return JsonCertStatusWithChain(cert, chain);
        }
    }
}
