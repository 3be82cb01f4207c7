/*
 * Contract for a model that exposes a JSON result and a content title.
 */
using Newtonsoft.Json.Linq;

namespace SelreRa.Models
{
    public interface IItemActionModel
    {
        JObject ResultJson { get; }
        string ContentTitle { get; }
    }
}
