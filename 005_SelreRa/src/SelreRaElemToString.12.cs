namespace SelreRa
{
  public static partial class SelreRaElemToString
  {
  }
}
