// STAND-IN for the power-of-attorney (МЧД) check service (POST /api/v1/power-attorney/check, JSON): finds each
// attorney named in the request's authoritiesBlock (base64 JSON {"authorities":[{"poaId":..}]}) in a registry file and
// checks the holder fields of the request's certificate, the document types (signedBlocks) and the inbound date.
// Registry: [{"poaId":"..","holder":{"cn":"..","snils":".."},"docTypes":[".."],"validFrom":"..","validTo":".."}]
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace OnlineServices
{
    public class AttorneyService
    {
        private readonly string _registry;

        public AttorneyService(string registry)
        {
            _registry = registry;
        }

        public string Answer(string body)
        {
            var request = JObject.Parse(body);
            var registry = File.Exists(_registry) ? JArray.Parse(File.ReadAllText(_registry)) : new JArray();
            var date = (DateTime)request["inboundDate"];
            var protocol = new JArray();
            foreach (var authority in request["authorities"])
            {
                var block = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)authority["authoritiesBlock"])));
                foreach (var poaId in block["authorities"].Select(a => (string)a["poaId"]))
                {
                    var poa = registry.FirstOrDefault(p => (string)p["poaId"] == poaId);
                    if (poa == null)
                    {
                        protocol.Add(Error("POA_NOT_FOUND", $"Доверенность {poaId} не найдена", "Проверьте номер доверенности"));
                        continue;
                    }
                    foreach (var field in ((JObject)poa["holder"]).Properties()
                        .Where(f => !string.Equals((string)f.Value, (string)request["certificate"][f.Name], StringComparison.OrdinalIgnoreCase)))
                        protocol.Add(Error("HOLDER_MISMATCH", $"Поле {field.Name} сертификата не совпадает с представителем доверенности {poaId}", null));
                    foreach (var docType in authority["signedBlocks"].Select(d => (string)d)
                        .Where(d => !poa["docTypes"].Any(t => (string)t == d)))
                        protocol.Add(Error("AUTHORITY_NOT_GRANTED", $"Доверенность {poaId} не даёт полномочий на документ {docType}", null));
                    if (date < (DateTime)poa["validFrom"] || date > (DateTime)poa["validTo"])
                        protocol.Add(Error("POA_EXPIRED", $"Доверенность {poaId} не действует на {date:O}", null));
                }
            }
            return new JObject { ["success"] = protocol.Count == 0, ["protocol"] = protocol }.ToString();
        }

        private static JObject Error(string mnemonic, string comment, string recommendation) =>
            new JObject { ["mnemonic"] = mnemonic, ["comment"] = comment, ["recommendation"] = recommendation };
    }
}
