namespace CryptoFile.FileService
{
    /// <summary>
    /// Вид результата проверки ЭП в задании сервиса каталога (значение resultFormat: HTML - бит 2)
    /// </summary>
    public enum VerifyResultType
    {
        Html = 4,
        FullHtml = 7
    }
}
