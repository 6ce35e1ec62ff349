namespace Pritatia.Efi.Resources.Path
{
    /// <summary>
    /// An implementation of IPritatiaPath that wraps a strongly typed object
    /// </summary>
    public class AsGenericIPritatiaPath<TActualObject> : AsIPritatiaPath
    {
        /// <summary>
        /// Instantiate
        /// </summary>
        /// <param name="obj">The object to wrap</param>
        /// <param name="propertyPath">The member path on obj</param>
        /// <param name="propertyName">The member name on obj</param>
        public AsGenericIPritatiaPath(TActualObject obj, string propertyPath, string propertyName)
            : base (obj, propertyPath, propertyName, staticValues: false)
        {
            Generic = obj;
        }

        /// <summary>
        /// Strongly typed object
        /// </summary>
        public TActualObject Generic { get; }
    }
}
