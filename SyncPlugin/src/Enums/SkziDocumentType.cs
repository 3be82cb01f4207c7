using System.ComponentModel;

namespace SyncPlugin.Enums
{
    /// <summary>
    /// The Description attribute holds the display title of each document.
    /// </summary>
    public enum SkziDocumentType
    {
        [Description("Заявка на обучение работе и установку криптосредства")]
        StatementTraining = 0,
        [Description("Заявление на изготовление сертификата ключа проверки ЭП")]
        StatementCert = 1
    }
}
