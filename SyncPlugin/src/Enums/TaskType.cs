namespace SyncPlugin.Enums
{
    /// <summary>
    /// The display name comes from TextValueAttribute through TaskTypeHelper.GetFriendlyName. A
    /// member without the attribute makes that method return null.
    /// </summary>
    public enum TaskType
    {
        [TextValueAttribute("Сообщение")]
        Message,
        [TextValueAttribute("Перезапуск приложения")]
        AppRestart,
        [TextValueAttribute("Запрос на сертификат")]
        CertificateRequest,
        [TextValueAttribute("Установка сертификата")]
        CertInstall,
        [TextValueAttribute("Диагностический пакет")]
        DiagPackage,
        [TextValueAttribute("Установка сертификата по умолчанию")]
        CertDefineDefault
    }
}
