// STAND-IN (part of the managed replacement of libxmlsec-wrapper.dll, see XmlSecWrapper.cs): XMLDSig with
// GOST R 34.10-2012 (256) / GOST R 34.11-2012 (256) for System.Security.Cryptography.Xml.SignedXml, by the
// cpxmlsec URIs registered with CryptoConfig. Hash and signature (s || r) by BouncyCastle as in GostCms; the
// private key of a GOST certificate is the PKCS#8 key in ~/.config/.mono/gost-containers whose public key it holds.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace SelreRa.Securty
{
    public static class GostXmlDsig
    {
        internal const string SignatureUrl = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256";
        internal const string DigestUrl = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256";

        internal static void Register()
        {
            CryptoConfig.AddAlgorithm(typeof(Description), SignatureUrl);
            CryptoConfig.AddAlgorithm(typeof(Hash), DigestUrl);
        }

        /// <summary>The certificate's GOST key (with its private key from the containers when asked), null when not GOST or no key.</summary>
        internal static Key KeyOf(X509Certificate2 cert, bool withPrivate)
        {
            var info = X509CertificateStructure.GetInstance(cert.RawData).SubjectPublicKeyInfo;
            if (!info.AlgorithmID.Algorithm.Id.StartsWith("1.2.643.")) return null;
            var pub = GostCms.PublicKey(info);
            if (!withPrivate) return new Key { Value = pub };
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "gost-containers");
            var point = pub.Q.Normalize().GetEncoded(false);
            var key = !Directory.Exists(dir) ? null : Directory.GetFiles(dir, "*.p8")
                .Select(f => PrivateKeyFactory.CreateKey(File.ReadAllBytes(f)) as ECPrivateKeyParameters)
                .FirstOrDefault(k => k != null && k.Parameters.G.Multiply(k.D).Normalize().GetEncoded(false).SequenceEqual(point));
            return key == null ? null : new Key { Value = key };
        }

        internal sealed class Key : AsymmetricAlgorithm
        {
            public ECKeyParameters Value;
        }

        public sealed class Hash : HashAlgorithm
        {
            private readonly IDigest _digest = DigestUtilities.GetDigest("1.2.643.7.1.1.2.2");
            public Hash() { HashSizeValue = 256; }
            public override void Initialize() => _digest.Reset();
            protected override void HashCore(byte[] array, int ibStart, int cbSize) => _digest.BlockUpdate(array, ibStart, cbSize);
            protected override byte[] HashFinal() => DigestUtilities.DoFinal(_digest);
        }

        public sealed class Description : SignatureDescription
        {
            public Description() { KeyAlgorithm = typeof(Key).AssemblyQualifiedName; DigestAlgorithm = typeof(Hash).AssemblyQualifiedName; }
            public override HashAlgorithm CreateDigest() => new Hash();
            public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key) => new Formatter { Key = (Key)key };
            public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key) => new Deformatter { Key = (Key)key };
        }

        private sealed class Formatter : AsymmetricSignatureFormatter
        {
            public Key Key;
            public override void SetKey(AsymmetricAlgorithm key) => Key = (Key)key;
            public override void SetHashAlgorithm(string strName) { }
            public override byte[] CreateSignature(byte[] rgbHash)
            {
                var signer = new ECGost3410Signer();
                signer.Init(true, new ParametersWithRandom(Key.Value, new SecureRandom()));
                var rs = signer.GenerateSignature(rgbHash);
                var size = Key.Value.Parameters.Curve.FieldSize / 8;
                return Arrays.Concatenate(GostCms.Be(rs[1], size), GostCms.Be(rs[0], size));
            }
        }

        private sealed class Deformatter : AsymmetricSignatureDeformatter
        {
            public Key Key;
            public override void SetKey(AsymmetricAlgorithm key) => Key = (Key)key;
            public override void SetHashAlgorithm(string strName) { }
            public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
            {
                var half = rgbSignature.Length / 2;
                var signer = new ECGost3410Signer();
                signer.Init(false, Key.Value);
                return signer.VerifySignature(rgbHash, new BigInteger(1, rgbSignature.Skip(half).ToArray()), new BigInteger(1, rgbSignature.Take(half).ToArray()));
            }
        }
    }
}
