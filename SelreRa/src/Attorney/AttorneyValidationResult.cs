namespace SelreRa.Attorney
{
    /// <summary>
    /// Unknown is zero, so an unset result counts as neither valid nor invalid.
    /// </summary>
    public enum AttorneyValidationResult
    {
        /// <summary>
        /// неизвестно
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// валидна
        /// </summary>
        Valid,

        /// <summary>
        /// невалидна
        /// </summary>
        Invalid
    }
}
