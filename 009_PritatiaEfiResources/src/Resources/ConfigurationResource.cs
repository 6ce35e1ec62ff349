/*
 * Empty internal class with only a parameterless constructor; holds no state.
 */
using System.IO.Compression;

namespace Pritatia.Efi.Resources.Resources
{
	internal class ConfigurationResource 
	{
		public ConfigurationResource()
		{
		}
	}
}
