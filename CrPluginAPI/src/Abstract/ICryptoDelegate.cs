namespace CrPluginAPI.Abstract
{
    using System.Collections.Generic;

    /// <summary>
    /// Contract a cryptography provider plugin implements; most operations take string parameters
    /// by name and report the outcome as a CrResult.
    /// </summary>
    public interface ICryptoDelegate
    {
        CrResult GetExtensions();
        CrResult DecryptVerify(Dictionary<string, string> operationParameters);
        CrResult GetCurrentCertificate(Dictionary<string, string> operationParameters);
        CrResult ChooseCertificate(Dictionary<string, string> chooseParams);
        CrResult CryptoInit(Dictionary<string, string> initParams);
        /// <summary>
        /// Only this call and SetCertificate take a bare string instead of a parameter dictionary.
        /// </summary>
        CrResult CheckSession(string sessionId);
        CrResult Sign(Dictionary<string, string> signParams);
        CrResult CounterSign(Dictionary<string, string> counterSignParams);
        CrResult Verify(Dictionary<string, string> verifyParams);
        CrResult Encrypt(Dictionary<string, string> encryptParams);
        CrResult Decrypt(Dictionary<string, string> decryptParams);
        CrResult MultipleSign(Dictionary<string, string> signParams);
        CrResult MultipleVerify(Dictionary<string, string> verifyParams);
        CrResult MultipleSignXml(Dictionary<string, string> signParams);
        CrResult MultipleVerifyXml(Dictionary<string, string> verifyParams);
        CrResult MultipleEncrypt(Dictionary<string, string> encryptParams);
        CrResult MultipleDecrypt(Dictionary<string, string> decryptParams);
        CrResult MultipleCounterSign(Dictionary<string, string> counterSignParams);
        CrResult SignEncrypt(Dictionary<string, string> operationParameters);
        CrResult KillSession(Dictionary<string, string> operationParameters);
        CrResult GetCrlData(Dictionary<string, string> operationParameters);
        CrResult GetX509NameValueList(Dictionary<string, string> operationParameters);
        CrResult GetCheckQualConfigVersions(Dictionary<string, string> operationParameters);
        /// <summary>
        /// LockFile, SetCertificate, the delegate setters and SetLatestCertificate return no
        /// CrResult, so callers get no status from them.
        /// </summary>
        void LockFile(Dictionary<string, string> operationParameters);
        void SetCertificate(string serialNumber);
        string GetCertRequestUrl();
        CrResult SignXml(Dictionary<string, string> signXmlParams);
        CrResult SignXmlSmev(Dictionary<string, string> signXmlParams);
        CrResult VerifyXml(Dictionary<string, string> verifyXmlParams);
        CrResult CalcHash(Dictionary<string, string> operationParameters);
        CrResult VerifyHash(Dictionary<string, string> operationParameters);
        /// <summary>
        /// Hands the plugin the host's callbacks; other operations may depend on them being set
        /// first.
        /// </summary>
        void SetActionDelegate(ActionDelegate actionDelegate);
        void SetVisualDelegate(VisualDelegate visualDelegate);
        void SetLatestCertificate();
        CrResult IsAttachedSignature(Dictionary<string, string> operationParameters);
    }
}
