using System;

namespace SelreRa
{
    internal partial class OldSelreRaChecker
    {
        /// <summary>
        /// Copies certificate and qualification results from the first chain entry into
        /// sign_info_status, and marks the whole signature -1 if any of the three results is -1.
        /// </summary>
        private void AddStatus(dynamic signJson)
        {
            var checkStatus = -2;
            var certStatus = -1;
            int verificationStatus = signJson.sign_info_status.verification_status;
            try
            {
                // If reading fails here, certStatus stays -1 and the signature ends up marked
                // invalid.
                certStatus = signJson[Chain][0][CertificateStatus][Result];
                signJson.sign_info_status.certificate_status = certStatus;
                // With qualified mode off, -2 is stored so a skipped check never counts as a
                // failure.
                checkStatus = _conf.CheckQualifiedMode > 0
                    ? signJson[Chain][0][QualifiedStatus][Result]
                    : -2;
                signJson.sign_info_status.qualified_status = checkStatus;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            if (certStatus == -1 || checkStatus == -1 || verificationStatus == -1)
            {
                signJson.signature_status = -1;
            }
        }
    }
}
