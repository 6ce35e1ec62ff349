namespace Pritatia.Efi.Resources
{
    /// <summary>
    /// Portable markings for a UI service (what ever that is), that determines if some object has editing privleges
    /// </summary>
    public interface IPermissionService
    {
        ///<summary>Throws if edits are not permitted</summary>
        public void TestEditable(object obj);

        ///<summary>A 'delegated' query for editing privleges</summary>
        public bool IsEditable(object obj);
    }
}
