namespace SelreRa
{
    public partial class SelreRaChecker
    {
    }
}
