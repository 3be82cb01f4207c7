/*
 * Bundles every input and result of one crypto request into a single object, so the code building
 * a request and the code running it can share one value. The request covers content and file
 * options, signature format, certificates, recipient data, a JSON payload, protocol saving and
 * verification switches. The class only stores the values it is given and formats them as text in
 * ToString.
 */
using SelreRa.Enums;
using SelreRa.Properties;
using CrPluginAPI;

using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;

namespace SelreRa
{
    /// <summary>
    /// Settings carrier for one signing, encryption or verification request; holds no logic beyond
    /// ToString, so every rule on which fields are used comes from the code that reads them.
    /// </summary>
    public class CryptoFormFields
    {
        /// <summary>
        /// Auto-properties have no initializers, so a new instance starts with null strings,
        /// arrays, collections, lists and JObject, false flags and zero numbers, and readers must
        /// cope with these defaults until a caller sets each value.
        /// </summary>
        public string Title { get; set; }
        public string SystemId { get; set; }
        public string Description { get; set; }
        public string Extension { get; set; }
        public int ContentType { get; set; }
        public string Content { get; set; }
        public bool SaveOnDisk { get; set; }
        public bool Attached { get; set; }
        public bool SearchFile { get; set; }
        public SignCadesFormat SignFormat { get; set; }
        public int SignatureType { get; set; }
        public X509Certificate2Collection X509Certificate2Collection { get; set; }
        public SelreRaOperationEnum CryptoOperation { get; set; }
        public string EncExtension { get; set; }
        public string References { get; set; }

        public bool LoadContent { get; set; }
        public bool GetCertificates { get; set; }
        /// <summary>
        /// Data and Signature keep the array reference they are given, so later writes to that same
        /// array by any holder are seen through these properties.
        /// </summary>
        public byte[] Data { get; set; }
        public byte[] Signature { get; set; }
        public string SignFileName { get; set; }

        public string[] SignExts { get; set; }
        public SignedCms SignedCms { get; set; }

        /// <summary>
        /// NetChecker is internal, so only code in this assembly can read or assign it, though
        /// ToString still prints its value.
        /// </summary>
        internal SelreRaChecker NetChecker { get; set; }

        public int ReciverCount { get; set; }
        public List<X509IssuerSerial> IssuerSerials { get; set; }


        public JObject JsonObject { get; set; }

        public bool SaveProtocol { get; set; }
        public string ProtocolPath { get; set; }
        public string SourceContentB64 { get; set; }
        public string Url { get; set; }
        public string SignComment { get; set; }

        public string ResourceId { get; set; }
        public bool AddResource { get; set; }
        public X509Certificate2Collection XmlCertificate2 { get; set; }

        public Enums.SignUsage SignUsage { get; set; } 
        public string SignatureNumber { get; set; }
        public bool VerifyOnlyGost { get; set; }
        public bool EnabledIcon { get; set; } 
        public bool SmevSign { get; set; }
        public string TargetNode { get; set; }

        /// <summary>
        /// ToString formats 29 values; Data, SignFileName, SignExts, SignComment, ResourceId,
        /// AddResource, XmlCertificate2, SignUsage, SignatureNumber, SmevSign and TargetNode are
        /// not among them, so they never appear in its text.
        /// </summary>
        public override string ToString()
        {
            // String.Format calls ToString on each value, so byte arrays, collections, SignedCms
            // and JObject print their type names rather than contents, and null values print as
            // empty text.
            return string.Format("Title: {0}, SystemId: {1}, Description: {2}, Extension: {3}, ContentType: {4}, Content: {5}, SaveOnDisk: {6}, Attached: {7}, SearchFile: {8}, SignFormat: {9}, SignatureType: {10}, X509Certificate2Collection: {11}, CryptoOperation: {12}, EncExtension: {13}, References: {14}, LoadContent: {15}, GetCertificates: {16}, Signature: {17}, SignedCms: {18}, NetChecker: {19}, ReciverCount: {20}, IssuerSerials: {21}, JsonObject: {22}, SaveProtocol: {23}, ProtocolPath: {24}, SourceContentB64: {25}, Url: {26}, VerifyOnlyGost: {27}, EnabledIcon: {28}",
                Title, SystemId, Description, Extension, ContentType, Content, SaveOnDisk, Attached, SearchFile, SignFormat, SignatureType, X509Certificate2Collection, CryptoOperation, EncExtension, References, LoadContent, GetCertificates, Signature, SignedCms, NetChecker, ReciverCount, IssuerSerials, JsonObject, SaveProtocol, ProtocolPath, SourceContentB64, Url, VerifyOnlyGost, EnabledIcon); 
        }
    }
}
