namespace SelreRa.Annotations
{
    /// <summary>
    /// Specifies condition type.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Specifies that method is skipped in case of <c>true</c> parameter passed.
        /// </summary>
        IS_TRUE,

        /// <summary>
        /// Specifies that method is skipped in case of <c>false</c> parameter passed.
        /// </summary>
        IS_FALSE,

        /// <summary>
        /// Specifies that method is skipped in case of <c>null</c> parameter passed.
        /// </summary>
        IS_NULL,

        /// <summary>
        /// Specifies that method is skipped in case of not <c>null</c> parameter passed.
        /// </summary>
        IS_NOT_NULL
    }
}
