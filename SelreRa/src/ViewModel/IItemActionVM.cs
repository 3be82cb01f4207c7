/*
 * Declares a command event delegate and what an item action view-model exposes: title, status,
 * signature list and model.
 */
using Newtonsoft.Json.Linq;

namespace SelreRa.ViewModel
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs args);

    public interface IItemAction
    {
        string HeaderTitle { get; set; }
        ResultType? Status { get; set; }
        SignatureListVM SignatureList { get; set; }
        Models.IItemActionModel Model { get; set; }
    }
}
