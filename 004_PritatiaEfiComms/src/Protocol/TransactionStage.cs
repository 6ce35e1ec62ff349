namespace Pritatia.Efi.Comms.Protocol;

/// <summary>
/// Stages of one transaction, listed as command, response header, then response payload.
/// </summary>
internal enum TransactionStage
{
    Command,
    ResponseHeader,
    ResponsePayload,
};
