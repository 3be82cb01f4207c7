namespace SelreRa
{
    public partial class CryptoCadesChecker
    {
        private readonly SelreRaChecker _selreRaChecker;
        private readonly bool _isFull;

        /// <summary>
        /// Keeps the main checker to share with this one; isFull picks the full check over the
        /// quick one.
        /// </summary>
        public CryptoCadesChecker(SelreRaChecker selreRaChecker, bool isFull)
        {
            _selreRaChecker = selreRaChecker;
            _isFull = isFull;
        }
    }
}
