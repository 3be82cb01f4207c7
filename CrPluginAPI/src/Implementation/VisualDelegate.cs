namespace CrPluginAPI.Implementation
{
    /// <summary>
    /// Concrete type with no extra behaviour, so the abstract event hub can be instantiated.
    /// </summary>
    public class VisualDelegate : Abstract.VisualDelegate
    {
        #region Constructors

        public VisualDelegate()
        {

        }

        #endregion
    }
}
