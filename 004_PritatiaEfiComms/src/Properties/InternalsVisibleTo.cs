[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Pritatia.Tests")]
