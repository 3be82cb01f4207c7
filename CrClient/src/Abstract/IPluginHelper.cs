using System.Collections.Generic;
using CrPluginAPI;

namespace CrClient.Abstract
{
    /// <summary>
    /// Вспомогательный класс для работы с плагинами
    /// </summary>
    public interface IPluginHelper
    {
        /// <summary>
        /// Перемещаем файл. 
        /// Необходимо при обновлении сервера ЭЦП. В файл CryptoServer.dll будет
        ///  записываться новый сервер.
        /// CryptoServer.dll на случай ошибок при обновлении будет перемещен в CryptoServer.bak.
        /// При ошибке rename в этом случат будет произведена попытка удалить файл из директории временных файлов.
        /// </summary>
        bool MoveFile(string busyFile);
        
        /// <summary>
        /// Метод очищает директорию dir от всех файлов с расширением ext
        /// </summary>
        void CleanDirectory(string dir, string ext);
        
        /// <summary>
        /// Returns a CrPlugin, the same type ExecuteUpdateOnStart takes as syncPlugin.
        /// </summary>
        CrPlugin LoadSyncPlugin(string dir);
        
        /// <summary>
        /// Takes sbyte arrays, not byte arrays, so callers holding byte[] data must convert before
        /// calling.
        /// </summary>
        bool CheckSignature(sbyte[] cryptoServerBytes, sbyte[] singnatureBytes);
        
        /// <summary>
        /// При запуске клиента запускаем обновление через Sync.
        /// </summary>
        /// <param name="syncPlugin">Плагин загрузчик</param>
        /// <param name="appPath">Директория с основной программой</param>
        Dictionary<string, string> ExecuteUpdateOnStart(CrPlugin syncPlugin, string appPath);
    }
}
