using System;

namespace SelreRa.Params
{
    /// <summary>
    /// Plain settings holder with no validation, so every property may be null or zero until it is
    /// set.
    /// </summary>
    public class CryptoApiParams
    {
        public String SignExtensions { get; set; }
        public String EncryptExts { get; set; }
        public Int32 RevocationFlag { get; set; }
        public Int32 RevocationMode { get; set; }
        public Int32 VerificationFlag { get; set; }
        
        /// <summary>
        /// Сертификат для использования по умолчанию
        /// </summary>
        public String DefaultCertificate { get; set; }
        
        public String ExtendedKeyUsages { get; set; }
        public String SerialNumbers { get; set; }
        public String SerialNumbersCa { get; set; }
        public String Cookies { get; set; }
        public String SystemId { get; set; }
        
        /// <summary>
        /// Login for cloud signing server
        /// </summary>
        public String CloudSignServerLogin { get; set; }
        
        /// <summary>
        /// Password for cloud signing server
        /// </summary>
        public String CloudSignServerPassword { get; set; }
        /// <summary>
        /// Algorithm values are kept as OID strings and are not checked here for format.
        /// </summary>
        public String EncryptAlgoritmOid { get; set; }
        public String TspHashAlgoritmOid { get; set; }

        /// <summary>
        /// Address of attorney web service
        /// </summary>
        public String AttorneyServiceAddress { get; set; }

        /// <summary>
        /// Modes and flags are raw integers, so any value outside the expected range passes through
        /// unchanged.
        /// </summary>
        public Int32 CheckQualifiedMode { get; set; }
        public String Policies { get; set; }
        public Boolean ForceInit { get; set; }
        public Boolean FinalResult { get; set; }
        public Boolean VerifyOnlyGost { get; set; }
        public Int32 SignFlag { get; set; }
        public String TspUrl { get; set; }
        public Boolean EnabledIcon { get; set; }
        public Boolean DisableVerifyCades { get; set; }
        /// <summary>
        /// When true, the server URL, login and password below are used, or SetLoginPassword
        /// supplies the credentials.
        /// </summary>
        public Boolean UseCloudSign { get; set; }
        public String CloudSignServerUrl { get; set; }

        /// <summary>
        /// Делегат запроса логина и пароля на облачную подпись
        /// </summary>
        public Action<String, String> SetLoginPassword { get; set; }
    }
}
