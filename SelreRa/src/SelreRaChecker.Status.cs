using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using CrPluginAPI;
using Newtonsoft.Json;

namespace SelreRa
{
    public partial class SelreRaChecker
    {
        internal void AddStatus(dynamic signJson)
        {
            int signInfoStatusBefore = signJson.sign_info_status.verification_status;
            // Starts at -1 so a failed read of the chain counts as a failed check and marks the
            // signature invalid.
            var certificateStatus = -1;
            // -2 means not checked; if reading it throws, it stays -2 and does not invalidate the
            // signature.
            var qualifiedStatus = -2;
            try
            {
                certificateStatus = signJson[Chain][0][CertificateStatus][Result];
                signJson.sign_info_status.certificate_status = certificateStatus;

                if (_conf.CheckQualifiedMode <= 0) qualifiedStatus = -2;
                else qualifiedStatus = signJson[Chain][0][QualifiedStatus][Result];
                signJson.sign_info_status.qualified_status = qualifiedStatus;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            // Any -1 from a check or an earlier verification invalidates the whole signature.
            if (certificateStatus == -1 || qualifiedStatus == -1 || signInfoStatusBefore == -1)
                signJson.signature_status = -1;
        }
    }
}
