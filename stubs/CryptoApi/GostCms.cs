// STAND-IN (part of the managed CryptoAPI replacement): GOST R 34.10-2001/2012 with BouncyCastle, which has
// the curves, digests and the EC-GOST signer but no GOST-2012 entry in its signer factories: key pairs,
// SubjectPublicKeyInfo, signing (s || r, big-endian) and checking a CMS signer's signature value.
using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace SelreRa.Securty
{
    internal static class GostCms
    {
        /// <summary>Key OID, curve and digest of each GOST provider type (2001: 75, 2012-256: 80, 2012-512: 81).</summary>
        internal static (string keyOid, string paramSet, string digestOid) KeyKind(uint providerType)
        {
            switch (providerType)
            {
                case 75: return ("1.2.643.2.2.19", "1.2.643.2.2.35.1", "1.2.643.2.2.30.1");
                case 81: return ("1.2.643.7.1.1.1.2", "1.2.643.7.1.2.1.2.1", "1.2.643.7.1.1.2.3");
                default: return ("1.2.643.7.1.1.1.1", "1.2.643.2.2.35.1", "1.2.643.7.1.1.2.2");
            }
        }

        internal static string HashOfKey(string keyOid)
            => keyOid == "1.2.643.2.2.19" ? "1.2.643.2.2.9" : keyOid == "1.2.643.7.1.1.1.2" ? "1.2.643.7.1.1.2.3" : "1.2.643.7.1.1.2.2";

        internal static AsymmetricCipherKeyPair GenerateKeyPair(string paramSet)
        {
            var gen = new ECKeyPairGenerator("ECGOST3410");
            gen.Init(new ECKeyGenerationParameters(new DerObjectIdentifier(paramSet), new SecureRandom()));
            return gen.GenerateKeyPair();
        }

        /// <summary>SubjectPublicKeyInfo: OCTET STRING of X || Y, each little-endian.</summary>
        internal static SubjectPublicKeyInfo PublicKeyInfo(ECPublicKeyParameters key, string keyOid, string paramSet, string digestOid)
        {
            var size = key.Parameters.Curve.FieldSize / 8;
            var q = key.Q.Normalize();
            var point = Arrays.Concatenate(Le(q.AffineXCoord.ToBigInteger(), size), Le(q.AffineYCoord.ToBigInteger(), size));
            var algParams = new DerSequence(new DerObjectIdentifier(paramSet), new DerObjectIdentifier(digestOid));
            return new SubjectPublicKeyInfo(new AlgorithmIdentifier(new DerObjectIdentifier(keyOid), algParams), new DerOctetString(point));
        }

        internal static ECPublicKeyParameters PublicKey(SubjectPublicKeyInfo info)
        {
            var paramSet = (DerObjectIdentifier)Asn1Sequence.GetInstance(info.AlgorithmID.Parameters)[0];
            var curve = ECGost3410NamedCurves.GetByOid(paramSet);
            var point = Asn1OctetString.GetInstance(Asn1Object.FromByteArray(info.PublicKeyData.GetBytes())).GetOctets();
            var half = point.Length / 2;
            var q = curve.Curve.CreatePoint(new BigInteger(1, Arrays.Reverse(point.Take(half).ToArray())), new BigInteger(1, Arrays.Reverse(point.Skip(half).ToArray())));
            return new ECPublicKeyParameters("ECGOST3410", q, paramSet);
        }

        internal static byte[] Sign(ECPrivateKeyParameters key, string digestOid, byte[] data)
        {
            var signer = new ECGost3410Signer();
            signer.Init(true, new ParametersWithRandom(key, new SecureRandom()));
            var rs = signer.GenerateSignature(DigestUtilities.CalculateDigest(digestOid, data));
            var size = key.Parameters.Curve.FieldSize / 8;
            return Arrays.Concatenate(Be(rs[1], size), Be(rs[0], size));
        }

        internal static bool Verify(ECPublicKeyParameters key, string digestOid, byte[] data, byte[] signature)
        {
            var half = signature.Length / 2;
            var signer = new ECGost3410Signer();
            signer.Init(false, key);
            return signer.VerifySignature(DigestUtilities.CalculateDigest(digestOid, data),
                new BigInteger(1, signature.Skip(half).ToArray()), new BigInteger(1, signature.Take(half).ToArray()));
        }

        /// <summary>Checks one CMS signer: RSA/ECDSA through BouncyCastle, GOST with the message digest and the value.</summary>
        internal static bool Verify(SignerInformation signer, X509Certificate cert, byte[] content)
        {
            var info = cert.CertificateStructure.SubjectPublicKeyInfo;
            if (!info.AlgorithmID.Algorithm.Id.StartsWith("1.2.643."))
                return signer.Verify(cert.GetPublicKey());
            var signedAttributes = signer.GetEncodedSignedAttributes();
            // Only the message-digest attribute is checked before the signature value.
            // SignerInformation.Verify in BouncyCastle also requires a content-type attribute
            // whenever signed attributes are present.
            if (signedAttributes != null)
            {
                var digest = signer.SignedAttributes[Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtMessageDigest];
                var expected = Asn1OctetString.GetInstance(digest.AttrValues[0]).GetOctets();
                if (content == null || !Arrays.ConstantTimeAreEqual(expected, DigestUtilities.CalculateDigest(signer.DigestAlgOid, content)))
                    return false;
            }
            return Verify(PublicKey(info), signer.DigestAlgOid, signedAttributes ?? content, signer.GetSignature());
        }

        internal static byte[] Be(BigInteger value, int size)
        {
            var bytes = value.ToByteArrayUnsigned();
            var result = new byte[size];
            Array.Copy(bytes, 0, result, size - bytes.Length, bytes.Length);
            return result;
        }

        private static byte[] Le(BigInteger value, int size) => Arrays.Reverse(Be(value, size));
    }
}
