namespace Pritatia.Efi;

/// <summary>
/// Describes general access type of the channel. Useful when deciding if a change needs to be
/// propagated to a persistent calibration or not offsets SetChannelValue and OverrideChannelValue
/// </summary>
public enum ChannelClasses : uint
{
    /// <summary>
    /// Predefined channels are accessed by ID into a predefined list. The indexes are 0-255
    /// these channels are typically not overridable or settable.
    /// </summary>
    Predefined = 0,

    /// <summary>
    /// I/O Channels are similar to predefined ones but these are prone to be settable or overridable if
    /// the hardware supports a profile
    /// </summary>
    IO,

    /// <summary>
    /// Extended channels need to be defined at initialization and correspond to parameter IDs governed
    /// by the channel manager (literal)
    /// </summary>
    Extended,

    /// <summary>
    /// Reserved
    ///  Not used yet...
    /// </summary>
    Reserved,

    IoChannel = IO,
    ExtendedChannel = Extended,
}
