using System.Security.Cryptography.Pkcs;
using Newtonsoft.Json.Linq;

namespace SelreRa.Models
{
    /// <summary>
    /// Input of a signature check: the CMS data, the check results and the GOST-only switch.
    /// </summary>
    public interface ISignatureListModel
    {
        /// <summary>
        /// Данные о подписях
        /// </summary>
        SignedCms SignedCms { get; set; }

        /// <summary>
        /// Результаты проверки по гостам
        /// </summary>
        JObject VerifyJson { get; set; }

        /// <summary>
        /// Проверять только ГОСТ
        /// </summary>
        bool OnlyGost { get; set; }
    }
}
