namespace Pritatia.Efi.HTL.Protocol 
{
    /// <summary>
    /// Groups HTLMessages and SessionMessages
    /// </summary>
    public enum MessageCategories : byte
    {
        /// <summary>
        /// Decides which enum MessageType is read as.
        /// </summary>
        Invalid,

        HTL,
        Session
  
    }
}
