/*
 * Defines the public directory and file types for the module. HefiDirectoryInfo carries cluster
 * counts and logging state, and its setters can only be called from this assembly. HefiFile pairs
 * a name with an internal index. The static HefiDirectory methods take a path or file and return
 * these types.
 */
using Pritatia.Efi.Comms.Protocol;
using System;
namespace Pritatia.Efi.Comms.Interface
{
    public class HefiDirectoryInfo
    {
        internal HefiDirectoryInfo() { }
        public uint Files { get; internal set; }
        public uint UsedClusters { get; internal set; }
        public uint FreeClusters { get; internal set; }
        public uint BytesPerCluster { get; internal set; }
        public bool LoggingActive { get; internal set; }
        public String Active { get; internal set; }
        public uint LoggingRate { get; internal set; }

    }

    public static class HefiDirectory
    {
		public static HefiFile[] GetFiles(String path)
		{
			return new HefiFile[0];
		}
		public static HefiDirectoryInfo GetInfo(String path)
		{
			return new HefiDirectoryInfo();
		}
		public static Boolean Delete(HefiFile file)
		{
			return false;
		}

	}

	public class HefiFile
	{
		public String Name;
		internal UInt32 _index;
		/// <summary>
		/// Copies the character array into a new string, and keeps the index for use inside the
		/// assembly only.
		/// </summary>
		internal HefiFile(char[] name, UInt32 index)
		{
			this.Name = new string( name);
			this._index = index;

		}
		public System.IO.Stream Open()
		{
			return System.IO.Stream.Null;
		}
	}
}
