namespace SelreRa
{
    /// <summary>Запись об аккредитованном УЦ из TSL.</summary>
    public class CertificationAuthority
    {
        public string Aki { get; set; }
        public string StartState { get; set; }
        public string Status { get; set; }
    }
}
