namespace SelreRa
{
    public static partial class SelreRaElemToString
    {
        /// <summary>
        /// Builds a JSON summary of an RFC 3161 timestamp token's TSTInfo; each optional field is
        /// added only when present, so absent fields are omitted rather than written as null.
        /// </summary>
        private static dynamic GetTimeStampInfo(Org.BouncyCastle.Tsp.TimeStampToken tst)
        {
            dynamic tstInfo = new Newtonsoft.Json.Linq.JObject();

            if (tst.TimeStampInfo.Accuracy != null)
            {
                tstInfo.accuracy = new Newtonsoft.Json.Linq.JObject();

                if (tst.TimeStampInfo.Accuracy.Micros != null)
                    tstInfo.accuracy.micros = tst.TimeStampInfo.Accuracy.Micros.ToString();

                if (tst.TimeStampInfo.Accuracy.Millis != null)
                    tstInfo.accuracy.millis = tst.TimeStampInfo.Accuracy.Millis.ToString();

                if (tst.TimeStampInfo.Accuracy.Seconds != null)
                    tstInfo.accuracy.seconds = tst.TimeStampInfo.Accuracy.Seconds.ToString();
            }

            // Generation time is shown in the machine's local time zone, so the same token prints
            // differently on machines in different zones.
            tstInfo.gen_time = tst.TimeStampInfo.GenTime.ToLocalTime().ToString(Constants.CrDateTimeF);

            if (tst.TimeStampInfo.GenTimeAccuracy != null)
                tstInfo.gen_time_accuracy = tst.TimeStampInfo.GenTimeAccuracy.ToString();

            if (tst.TimeStampInfo.GetMessageImprintDigest() != null)
                tstInfo.get_message_imprint_digest = SelreRa.utils.SelreRaUtils.ByteArrayToString(tst.TimeStampInfo.GetMessageImprintDigest());

            if (tst.TimeStampInfo.HashAlgorithm?.Algorithm.Id != null)
                tstInfo.hash_algorithm = SelreRaOids.OidToString(tst.TimeStampInfo.HashAlgorithm.Algorithm.Id);

            // Always written, so ordering appears as false when the token does not claim it.
            tstInfo.is_ordered = tst.TimeStampInfo.IsOrdered;

            if (tst.TimeStampInfo.MessageImprintAlgOid != null)
                tstInfo.message_imprint_alg_oid = SelreRaOids.OidToString(tst.TimeStampInfo.MessageImprintAlgOid);

            if (tst.TimeStampInfo.Nonce != null)
                tstInfo.nonce = tst.TimeStampInfo.Nonce.ToString();

            if (tst.TimeStampInfo.Policy != null)
                tstInfo.policy = SelreRaOids.OidToString(tst.TimeStampInfo.Policy);

            if (tst.TimeStampInfo.SerialNumber != null)
                tstInfo.serial_number = SerialToHexString(tst.TimeStampInfo.SerialNumber);

            if (tst.TimeStampInfo.Tsa != null)
                tstInfo.tsa = string.Join("; ",(System.Collections.Generic.IEnumerable<string>)GeneralNameToString(tst.TimeStampInfo.Tsa));

            return tstInfo;
        }
    }
}
