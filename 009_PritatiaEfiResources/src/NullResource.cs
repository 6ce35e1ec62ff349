using System.IO;

namespace Pritatia.Efi.Resources
{
	/// <summary>
	/// A resource without a location on disk, meant to only keep track of a resource in memory.
	/// </summary>
	internal class NullResource : PritatiaResource
	{
		/// <summary>
		/// Always reports Unknown type, never available and never stream-capable, so callers can
		/// hold it in place of a real resource without special cases.
		/// </summary>
		internal NullResource() : base(ResourceType.Unknown) { }

		public override bool Available => false;

		public override bool SupportsStreams => false;

		public override bool Remove() => false;

		/// <summary>
		/// Stream.Null reads as empty and discards writes, so callers need no null checks.
		/// </summary>
		public override Stream TryOpen() => Stream.Null;

		public override Stream Open() => Stream.Null;

		public override Stream Create() => Stream.Null;

		public override void CopyTo(IPritatiaResource target)
		{
			throw new PritatiaResourceException("CopyTo() not supported for this resource:" + this + "->" + target);
		}

		public override bool IsNewer(IPritatiaResource target) => false;
	}
}
