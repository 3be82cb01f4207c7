using System.Windows.Forms;
using CrPluginAPI;

namespace CrClient.Abstract
{
    /// <summary>
    /// Интерфейс для взаимодействия с визуальной оболочкой клиента
    /// </summary>
    public interface IVisualLayer
    {
        /// <summary>
        /// Добавление иконки в статус бар
        /// </summary>
        void AddActiveIcon(CrPluginAPI.ActiveIcon activeIcon);
        /// <summary>
        /// Удаление иконки из статус бара
        /// </summary>
        void RemoveActiveIcon();
        /// <summary>
        /// Добавление сообщения (ниоткуда)
        /// </summary>
        /// <param name="title">Заголовок сообщения</param>
        /// <param name="message">Содержимое сообщения</param>
        /// <param name="icon">Иконка сообщения</param>
        /// <param name="timeOut">Время отображения сообшения</param>
        void ShowBalloonTip(string title, string message, ToolTipIcon icon, int timeOut = 0);
        
    }
}
