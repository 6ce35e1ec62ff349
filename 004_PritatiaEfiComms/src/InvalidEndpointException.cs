using System;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms
{
  /// <summary>
  /// An exception indicating that request was made on an unopened/invalid endpoint.
  /// </summary>
  public class InvalidEndpointException : CommunicationsException
  {
    /// <summary>
    /// Maps to Errors.CommsInvalidEndpoint so callers can branch on the error code as well as on the
    /// exception type.
    /// </summary>
    public InvalidEndpointException(string message) : base(Errors.CommsInvalidEndpoint, message)
    {
    }
  }

  /// <summary>
  /// An exception indicating that request was made on a busy endpoint.
  /// </summary>
  public class BusyException : CommunicationsException
  {
    public BusyException(string message) : base(Errors.CommsBusy, message)
    {
    }
  }

  /// <summary>
  /// An exception indicating that request was made on a muted endpoint.
  /// </summary>
  public class MutedException : CommunicationsException
  {
    public MutedException(string message) : base(Errors.CommsMuted, message)
    {
    }
  }

  /// <summary>
  /// An exception indicating that request was made on an without sufficient resources.
  /// </summary>
  public class ResourcesException : CommunicationsException
  {
    public ResourcesException(string message) : base(Errors.CommsResources, message)
    {
    }
  }

  /// <summary>
  /// An exception indicating that operation is not valid. This is broad and can cover several conditions, all of which do not indicate incomplete
  /// or invalid attempts to access lower layer or accidental usage of protected code on a closed device.
  /// </summary>
  public class InvalidUseException : CommunicationsException
  {
    public InvalidUseException(string message) : base(Errors.CommsInvalidUse, message)
    {
    }
  }

  /// <summary>
  /// An exception indicating that request timed out. NOTE: the request may have failed for various reasons, and the information
  /// captured and logged in the exception doesn't specify the condition.
  /// </summary>
  public class TimeoutException : CommunicationsException
  {
    /// <summary>
    /// This type shadows System.TimeoutException inside this namespace; code here that needs the
    /// framework type has to qualify it.
    /// </summary>
    public TimeoutException(string message) : base(Errors.CommsTimeout, message)
    {
    }
  }

  /// <summary>
  /// An exception thrown when there is a general problem updating firmware.
  /// </summary>
  public class FirmwareUpdateException : CommunicationsException
  {
    /// <summary>
    /// The inner exception is passed as null explicitly, so a firmware update failure never carries
    /// the underlying cause.
    /// </summary>
    public FirmwareUpdateException(string message) : base(Errors.CommsFwUpdate, message, null)
    {

    }
  }
}
