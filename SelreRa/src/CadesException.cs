using System;

namespace SelreRa
{
    /// <summary>
    /// Thrown by hash calculation; the checker logs it and treats the hash as not matching.
    /// </summary>
    public class CadesException : Exception
    {
        public CadesException(string message) : base(message) { }
    }
}
