namespace Pritatia.Efi.HTL.Events 
{
    /// <summary>
    /// Events passed from the HTL Server. 
    /// Generally they are created in the HTL itself
    /// </summary>
    public enum EventTypes : uint
    {
        /// <summary>
        /// Category of an HTLEvent, carried in its Event field.
        /// </summary>
        Invalid,

        LinkLayer,

        HTL,

        Session,

        Logging,

    }
}
