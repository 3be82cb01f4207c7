namespace DownloadPlugin.Abstract
{
    /// <summary>
    /// Загрузка данных по адресу
    /// </summary>
    public interface IDataLoader
    {
        byte[] DownloadData(string url);

        void DownloadFile(string url, string filename);
    }
}
