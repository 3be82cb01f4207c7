// STAND-IN (part of the managed CryptoAPI replacement): a key container of the software GOST provider,
// export of its public key as CERT_PUBLIC_KEY_INFO, and CryptSignAndEncodeCertificate for a certificate
// request (CERT_REQUEST_INFO -> PKCS#10 signed with GOST R 34.10 by BouncyCastle). A new container's
// private key is kept as PKCS#8 in ~/.config/.mono/gost-containers/<container>.p8.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;

namespace SelreRa.Securty
{
    internal static class CsrSupport
    {
        /// <summary>
        /// The algId argument is ignored: the curve and OIDs come from the provider type alone.
        /// CryptGenKey uses the algorithm or key spec it is passed.
        /// </summary>
        internal static bool GenKey(SafeCryptProvHandle prov, int algId, out SafeCspKeyHandle key)
        {
            key = new SafeCspKeyHandle();
            var provider = CAPI.Get<CAPI.Provider>(prov.DangerousGetHandle());
            if (provider == null) return false;
            var kind = GostCms.KeyKind(provider.Type);
            var state = new CAPI.KeyState { Pair = GostCms.GenerateKeyPair(kind.paramSet), KeyOid = kind.keyOid, ParamOid = kind.paramSet, DigestOid = kind.digestOid };
            provider.Key = state;
            if (!string.IsNullOrEmpty(provider.Container))
            {
                var dir = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "gost-containers"));
                File.WriteAllBytes(Path.Combine(dir.FullName, provider.Container + ".p8"),
                    PrivateKeyInfoFactory.CreatePrivateKeyInfo(state.Pair.Private).GetDerEncoded());
            }
            key = new SafeCspKeyHandle(CAPI.Put(state));
            return true;
        }

        /// <summary>CERT_PUBLIC_KEY_INFO in one block: the structure, then its parameter and key bytes.</summary>
        internal static bool ExportPublicKeyInfo(SafeCryptProvHandle prov, SafeLocalAllocHandle info, ref uint cb)
        {
            var state = CAPI.Get<CAPI.Provider>(prov.DangerousGetHandle())?.Key;
            if (state == null) return false;
            var spki = GostCms.PublicKeyInfo((ECPublicKeyParameters)state.Pair.Public, state.KeyOid, state.ParamOid, state.DigestOid);
            var parameters = spki.AlgorithmID.Parameters.ToAsn1Object().GetDerEncoded();
            var keyBits = spki.PublicKeyData.GetBytes();
            var structSize = Marshal.SizeOf<CAPI.CERT_PUBLIC_KEY_INFO>();
            var needed = (uint)(structSize + parameters.Length + keyBits.Length);
            if (info == null || info.IsInvalid) { cb = needed; return true; }
            if (cb < needed) { cb = needed; return false; }
            var p = info.DangerousGetHandle();
            Marshal.Copy(parameters, 0, p + structSize, parameters.Length);
            Marshal.Copy(keyBits, 0, p + structSize + parameters.Length, keyBits.Length);
            Marshal.StructureToPtr(new CAPI.CERT_PUBLIC_KEY_INFO
            {
                Algorithm = new CAPI.CRYPT_ALGORITHM_IDENTIFIER
                {
                    pszObjId = state.KeyOid,
                    Parameters = new CAPI.CRYPTOAPI_BLOB { cbData = (uint)parameters.Length, pbData = p + structSize }
                },
                PublicKey = new CAPI.CRYPT_BIT_BLOB { cbData = (uint)keyBits.Length, pbData = p + structSize + parameters.Length }
            }, p, false);
            cb = needed;
            return true;
        }

        /// <summary>Signs the request with the container's key; the signed DER is kept for the second call.</summary>
        internal static bool SignRequest(SafeCryptProvHandle prov, IntPtr structType, SafeLocalAllocHandle requestInfo,
            SafeLocalAllocHandle signatureAlgorithm, byte[] encoded, ref uint cb)
        {
            var provider = CAPI.Get<CAPI.Provider>(prov.DangerousGetHandle());
            var state = provider?.Key;
            if (state == null || structType.ToInt64() != CAPI.CRYPT_REQUEST_TO_BE_SIGNED) return false;
            // The first signed request is cached on the provider and returned for every later
            // call, even with different request info or algorithm. CryptSignAndEncodeCertificate
            // encodes and signs the request given on each call.
            if (provider.SignedRequest == null)
            {
                var info = Marshal.PtrToStructure<CAPI.CERT_REQUEST_INFO>(requestInfo.DangerousGetHandle());
                var attributes = new Asn1EncodableVector();
                var attrSize = Marshal.SizeOf<CAPI.CRYPT_ATTRIBUTE>();
                var blobSize = Marshal.SizeOf<CAPI.CRYPTOAPI_BLOB>();
                for (var i = 0; i < info.cAttribute; i++)
                {
                    var attr = Marshal.PtrToStructure<CAPI.CRYPT_ATTRIBUTE>(info.rgAttribute + i * attrSize);
                    var values = Enumerable.Range(0, (int)attr.cValue)
                        .Select(j => Asn1Object.FromByteArray(CAPI.ReadBlob(Marshal.PtrToStructure<CAPI.CRYPTOAPI_BLOB>(attr.rgValue + j * blobSize))))
                        .ToArray();
                    attributes.Add(new AttributePkcs(new DerObjectIdentifier(attr.pszObjId), new DerSet(values)));
                }
                var spki = new SubjectPublicKeyInfo(
                    new AlgorithmIdentifier(new DerObjectIdentifier(info.SubjectPublicKeyInfo.Algorithm.pszObjId),
                        Asn1Object.FromByteArray(CAPI.ReadBlob(info.SubjectPublicKeyInfo.Algorithm.Parameters))),
                    CAPI.ReadBlob(new CAPI.CRYPTOAPI_BLOB { cbData = info.SubjectPublicKeyInfo.PublicKey.cbData, pbData = info.SubjectPublicKeyInfo.PublicKey.pbData }));
                var body = new CertificationRequestInfo(X509Name.GetInstance(Asn1Object.FromByteArray(CAPI.ReadBlob(info.Subject))), spki, new DerSet(attributes));
                var algorithm = Marshal.PtrToStructure<CAPI.CRYPT_ALGORITHM_IDENTIFIER>(signatureAlgorithm.DangerousGetHandle()).pszObjId;
                var signature = GostCms.Sign((ECPrivateKeyParameters)state.Pair.Private, GostCms.HashOfKey(state.KeyOid), body.GetDerEncoded());
                provider.SignedRequest = new CertificationRequest(body, new AlgorithmIdentifier(new DerObjectIdentifier(algorithm)), new DerBitString(signature)).GetDerEncoded();
            }
            var der = provider.SignedRequest;
            if (encoded == null) { cb = (uint)der.Length; return true; }
            if (cb < der.Length) { cb = (uint)der.Length; return false; }
            Array.Copy(der, encoded, der.Length);
            cb = (uint)der.Length;
            return true;
        }
    }
}
