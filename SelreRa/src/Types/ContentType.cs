namespace SelreRa
{
    /// <summary>Где лежит контент операции: сам контент (base64), URL или путь к файлу.</summary>
    public enum ContentType
    {
        Content = 0,
        Msg = 0,
        Url = 1,
        File = 2
    }
}
