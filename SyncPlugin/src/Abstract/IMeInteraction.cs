namespace SyncPlugin.Abstract
{
    public interface IMeInteraction
    {
        /// <summary>
        /// Sets the server address that the other calls use, so it has to be called first.
        /// </summary>
        void SetUrl(string url);
        /// <summary>
        /// Регистировать рабочую станцию на сервере
        /// </summary>
        object RegisterPc();
        /// <summary>
        /// Регистировать пользователя на сервере
        /// </summary>
        /// <param name="userInfo">Объект с данными о пользователе</param>
        bool RegisterUser(object userInfo);

        /// <summary>
        /// Активировать пользователя на сервере
        /// </summary>
        /// <param name="uid">Идентификатор пользователя</param>
        /// <param name="cid">КриптоID</param>
        bool ActivateUser(string uid, string cid);


        /// <summary>
        /// Скачать документ по заявке
        /// </summary>
        /// <param name="formname">'certStatement', 'sksiTrainingStatement'</param>
        /// <param name="cid">КриптоID</param>
        /// <param name="uid">Идентификатор пользователя</param>
        byte[] LoadPrintForm(string formname, string cid, string uid);

        /// <summary>
        /// Takes the same form names and identifiers as LoadPrintForm, but opens the form instead
        /// of returning its bytes.
        /// </summary>
        void OpenStatementForm(string formname, string cid, string uid);
    }
}
