using System;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms
{
  /// <summary>
  /// Contains the arguments used when any endpoints latest list of comms interfaces and their status has changed.
  /// </summary>
  public class ModuleAvailableEventArgs : EventArgs
  {
    internal ModuleAvailableEventArgs(ModuleDescriptor descriptor, Availability id, EndpointProvider ep, PritatiaModule module) : base()
    {
      Module = module;
      Descriptor = descriptor;
      Availability = id;
      Provider = ep;
    }

    /// <summary>
    /// The unavailable case uses a placeholder module built with false, so Module is never null
    /// even when Availability is Unavailable.
    /// </summary>
    internal ModuleAvailableEventArgs(ModuleDescriptor descriptor, Availability id, EndpointProvider ep) : this(descriptor, id, ep, new PritatiaModule(false))
    {

    }

    /// <summary>
    /// The latest comms interface as an PritatiaModule object descripting the module (device).
    /// </summary>
    public PritatiaModule Module { get; private set; }

    public ModuleDescriptor Descriptor { get; private set; }

    /// <summary>
    /// The most recent status of comms interfaces. If the interface is Unavailable, then <see cref="Module"/> will have null values.
    /// If the interface becomes Available, then <see cref="ModuleAvailableEventArgs.Module"/> will be populdated.
    /// </summary>
    public Availability Availability { get; private set; }

    public EndpointProvider Provider { get; private set; }

    public override string ToString()
    {
      // Formats as "[Availability]:Module"; Descriptor and Provider are left out.
      return $"[{Availability}]:{Module}";
    }
  }
}
