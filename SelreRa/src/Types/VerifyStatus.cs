namespace SelreRa.SelreRaTypes
{
    /// <summary>Статус проверки подписи в дереве подписей (как коды результата: 0 - верна, -1 - не верна).</summary>
    public enum VerifyStatus
    {
        Undefined = -2,
        Failed = -1,
        Success = 0
    }
}
