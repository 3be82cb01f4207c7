using System;
using System.Security.Cryptography.X509Certificates;
using SelreRa.qualified;
using SelreRa.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelreRa
{
    public partial class SelreRaChecker
    {
        /// <summary>
        /// Returns the conditions under which the configured checks were run.
        /// </summary>
        /// <returns>
        /// A <see cref="JObject"/> containing the checked extended key usages and policies, the verification settings, the final result and, if available, the TSL version and TSL date.
        /// </returns>
        internal JObject GetVerificationConditions()
        {
            dynamic result = new JObject();

            // Both arrays are always present, so an empty or whitespace setting yields an empty
            // array rather than a missing field.
            result.checked_extended_key_usages = new JArray();
            result.checked_policies = new JArray();
            // Comma lists are trimmed, so "a, b" gives ["a","b"]; an empty item between two commas
            // stays as an empty string.
            if (!string.IsNullOrWhiteSpace(_conf.ExtendedKeyUsages))
                foreach (var key in _conf.ExtendedKeyUsages.Split(','))
                    result.checked_extended_key_usages.Add(key.Trim());
            if (!string.IsNullOrWhiteSpace(_conf.Policies))
                foreach (var policy in _conf.Policies.Split(','))
                    result.checked_policies.Add(policy.Trim());
            result.verification_flag = _conf.VerificationFlags;
            // Revocation flag and mode are stored as integers, not enum names.
            result.revocation_flag = SelreRaUtils.RevFlagToInt(_conf.RevocationFlag);
            result.revocation_mode = SelreRaUtils.RevModeToInt(_conf.RevocationMode);
            result.check_qualified_mode = _conf.CheckQualifiedMode;
            result.final_result = _conf.FinalResult;

            // The TSL fields are added only when the trust list is loaded and qualified checking
            // is not inactive; otherwise the object ends without tsl_version and tsl_date.
            if (!TslList.IsTslInitialized() || _conf.CheckQualifiedMode == QualifiedMode.Inactive)
                return result;

            result.tsl_version = TslList.GetTslVersion();
            result.tsl_date = TslList.GetTslDate();

            return result;
        }
    }
}
