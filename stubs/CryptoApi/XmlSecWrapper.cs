// STAND-IN: managed replacement of the native xmlsec wrapper library (libxmlsec-wrapper.dll) that
// SelreRa's XmlSecUnmanaged declares. Same five entry points, built on System.Security.Cryptography.Xml:
// enveloped/detached XMLDSig with exclusive c14n (the SMEV transform is done as exclusive c14n), RSA or GOST
// (GostXmlDsig.cs), the signing certificate with its private key from CurrentUser\My (GOST: from its key
// container), and verification of every Signature element of a document into the JSON the wrapper returns.
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using SelreRa.Securty;

namespace SelreRa
{
    public static class XmlSecWrapper
    {
        private static X509Certificate2 _cert;

        static XmlSecWrapper() => GostXmlDsig.Register();

        public static int WrapperInitLib() => 0;

        /// <summary>Finds the certificate with its private key in CurrentUser\My: 0, or -1 when there is none.</summary>
        public static int WrapperInit(byte[] certContent, int certLen, ref XmlSecUnmanaged.xmlErrorsCallback errorDelegate)
        {
            var raw = certContent.Take(certLen).ToArray();
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                _cert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.RawData.SequenceEqual(raw) && (c.HasPrivateKey || GostXmlDsig.KeyOf(c, true) != null));
            }
            return _cert == null ? -1 : 0;
        }

        public static void WrapperShutdown()
        {
        }

        public static int WrapperSignXml(byte[] content, int contentLen, byte[] uri, int smevSign, byte[] targetNode,
            byte[] idSignature, byte[] prefixSignature, ref IntPtr sResultPtr, int disabledAddCertInfo)
        {
            if (_cert == null) return -1;
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(new MemoryStream(content, 0, contentLen));

            var key = (AsymmetricAlgorithm)GostXmlDsig.KeyOf(_cert, true) ?? _cert.GetRSAPrivateKey() ?? _cert.PrivateKey;
            var signed = new SignedXml(doc) { SigningKey = key };
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            if (key is RSA) signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            if (key is GostXmlDsig.Key) signed.SignedInfo.SignatureMethod = GostXmlDsig.SignatureUrl;

            var uris = Text(uri).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).ToList();
            if (uris.Count == 0) uris.Add("");
            foreach (var u in uris)
            {
                var reference = new Reference(u.Length == 0 || u.StartsWith("#") ? u : "#" + u) { DigestMethod = key is GostXmlDsig.Key ? GostXmlDsig.DigestUrl : SignedXml.XmlDsigSHA256Url };
                if (smevSign == 0) reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signed.AddReference(reference);
            }

            var id = Text(idSignature);
            if (id.Length > 0) signed.Signature.Id = id;
            if (disabledAddCertInfo != 1)
            {
                signed.KeyInfo = new KeyInfo();
                signed.KeyInfo.AddClause(new KeyInfoX509Data(_cert));
            }
            signed.ComputeSignature();

            var signature = doc.ImportNode(signed.GetXml(), true);
            var prefix = Text(prefixSignature);
            if (prefix.Length > 0) SetPrefix(signature, prefix);
            var target = Text(targetNode);
            var parent = target.Length > 0 ? doc.GetElementsByTagName(target).Cast<XmlNode>().FirstOrDefault() : null;
            (parent ?? doc.DocumentElement).AppendChild(signature);
            sResultPtr = Marshal.StringToHGlobalAnsi(doc.OuterXml);
            return 0;
        }

        /// <summary>Checks every ds:Signature of the document; the result is the wrapper's JSON.</summary>
        public static int WrapperVerifyXml(byte[] content, int contentLen, ref IntPtr result)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(new MemoryStream(content, 0, contentLen));
            var signatures = new JArray();
            foreach (XmlElement element in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToList())
            {
                dynamic json = new JObject();
                var signed = new SignedXml(doc);
                var status = -1;
                try
                {
                    signed.LoadXml(element);
                    var cert = signed.KeyInfo?.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
                    if (cert != null)
                    {
                        json.X509Certificate = Convert.ToBase64String(cert.RawData);
                        status = (GostXmlDsig.KeyOf(cert, false) is AsymmetricAlgorithm gost ? signed.CheckSignature(gost) : signed.CheckSignature(cert, true)) ? 0 : -1;
                    }
                    json.sign_method = signed.SignedInfo.SignatureMethod;
                    json.canonic_method = signed.SignedInfo.CanonicalizationMethod;
                    var references = new JArray();
                    foreach (Reference reference in signed.SignedInfo.References)
                        references.Add(new JObject
                        {
                            ["uri"] = reference.Uri,
                            ["type"] = reference.Type,
                            ["transforms"] = Transforms(reference.TransformChain)
                        });
                    json.references = references;
                }
                catch (Exception)
                {
                    status = -2;
                }
                json.sign_info_status = new JObject { ["verification_status"] = status };
                signatures.Add(json);
            }
            result = Marshal.StringToHGlobalAnsi(new JObject { ["signatures"] = signatures }.ToString());
            return 0;
        }

        private static JArray Transforms(TransformChain chain)
        {
            var result = new JArray();
            for (var i = 0; i < chain.Count; i++) result.Add(chain[i].Algorithm);
            return result;
        }

        private static string Text(byte[] data) => data == null ? "" : Encoding.UTF8.GetString(data).TrimEnd('\0');

        private static void SetPrefix(XmlNode node, string prefix)
        {
            if (node.NamespaceURI == SignedXml.XmlDsigNamespaceUrl) node.Prefix = prefix;
            foreach (XmlNode child in node.ChildNodes) SetPrefix(child, prefix);
        }
    }
}
