/*
 * Previews content within a length limit and saves it to a file or to temp.
 */
namespace SelreRa.Models
{
    public interface IContentControlModel
    {
        string GetContentPreview(int maxLength);
        bool SaveContentToFile();
        string SaveContentToTemp();
    }
}
