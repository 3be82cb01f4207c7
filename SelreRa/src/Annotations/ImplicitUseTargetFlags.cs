using System;

namespace SelreRa.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked with <seealso cref="MeansImplicitUseAttribute"/> or <seealso cref="UsedImplicitlyAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default refers forward to Itself, which C# allows; both equal 1, so Default adds no
        /// separate bit.
        /// </summary>
        Default = Itself,
        Itself = 1,

        /// <summary>
        /// Members of entity marked with attribute are considered used.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Entity marked with attribute and all its members considered used.
        /// </summary>
        WithMembers = Itself | Members
    }
}
