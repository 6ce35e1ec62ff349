[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Pritatia.Efi.Comms")]
