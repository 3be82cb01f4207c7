using System.Security.Cryptography.X509Certificates;
using SelreRa.qualified;
using SelreRa.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelreRa
{
    partial class OldSelreRaChecker
    {
        /// <summary>
        /// Builds the JSON conditions object sent with a signature check. Both lists are always
        /// present, empty when their setting is blank.
        /// </summary>
        private JObject GetVerificationConditions()
        {
            dynamic verifCond = new JObject();
            verifCond.checked_extended_key_usages = new JArray();
            verifCond.checked_policies = new JArray();
            if (!string.IsNullOrWhiteSpace(_conf.ExtendedKeyUsages))
            {
                // Entries are split on commas and trimmed only; empty entries from doubled or
                // trailing commas are kept.
                foreach (var keyUsage in _conf.ExtendedKeyUsages.Split(','))
                {
                    verifCond.checked_extended_key_usages.Add(keyUsage.Trim());
                }
            }
            if (!string.IsNullOrWhiteSpace(_conf.Policies))
            {
                foreach (var policy in _conf.Policies.Split(','))
                {
                    verifCond.checked_policies.Add(policy.Trim());
                }
            }
            verifCond.verification_flag = _conf.VerificationFlags;
            verifCond.revocation_flag = SelreRaUtils.RevFlagToInt(_conf.RevocationFlag);
            verifCond.revocation_mode = SelreRaUtils.RevModeToInt(_conf.RevocationMode);
            verifCond.check_qualified_mode = _conf.CheckQualifiedMode;
            // TSL version and date are added only when the list is loaded and qualified checking
            // is not NONE; otherwise those fields are absent.
            if(!TslList.IsTslInitialized() || _conf.CheckQualifiedMode == QualifiedMode.NONE)
                return verifCond;
            verifCond.tsl_version = TslList.GetTslVersion();
            verifCond.tsl_date = TslList.GetTslDate();
            return verifCond;
        }
    }
}
