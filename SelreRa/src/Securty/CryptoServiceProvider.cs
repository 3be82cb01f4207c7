using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using static SelreRa.Securty.CAPI;

namespace SelreRa.Securty
{
    /// <summary>
    /// A provider as returned by enumeration, with its type, name and the algorithms filled in by
    /// LoadAlgorithms.
    /// </summary>
    public class CryptoServiceProvider
    {
        public List<CryptoAlgorithm> Algorithms;
        public CryptoServiceProvider(uint type, string name)
        {
            Type = type;
            Name = name;
            Algorithms = new List<CryptoAlgorithm>();
        }

        public uint Type { get; set; }
        public string Name { get; set; }
    }

    public class CryptoAlgorithm
    {
        #region constants
        /// <summary>
        /// Algorithm class values sit in bits 13 to 15 of an ALG_ID; GetAlgClass masks those bits
        /// with 0xE000 and compares them with these.
        /// </summary>
        internal const int AlgClassSignature = (1 << 13);
        internal const int AlgClassDataEncrypt = (3 << 13);
        internal const int AlgClassHash = (4 << 13);
        internal const int AlgClassKeyExchange = (5 << 13);
        #endregion

        public CryptoAlgorithm(uint algId, string name)
        {
            AlgId = algId;
            Oid = CertAlgIdToOid(algId);
            Name = name;
            Type = GetAlgClass(algId);
        }

        public uint AlgId { get; set; }
        public string Name { get; set; }
        public string Oid { get; set; }
        public AlgorithmClassEnum Type { get; private set; }

        private static AlgorithmClassEnum GetAlgClass(uint algId)
        {
            switch (algId & 0xE000)
            {
                case AlgClassDataEncrypt:
                    return AlgorithmClassEnum.Encrypt;
                case AlgClassHash:
                    return AlgorithmClassEnum.Hash;
                case AlgClassKeyExchange:
                    return AlgorithmClassEnum.Exchange;
                case AlgClassSignature:
                    return AlgorithmClassEnum.Signature;
                default:
                    return AlgorithmClassEnum.Unknown;
            }
        }

        /// <summary>
        /// The native lookup is marked so that a corrupted-state exception from it can be caught
        /// further up; an unknown ID gives a null OID.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static string CertAlgIdToOid(uint algId)
        {
            var ptr = CAPIUnsafe.CertAlgIdToOID(algId);
            return Marshal.PtrToStringAnsi(ptr);
        }
    }
}
