using System;
using System.IO;
using System.Linq;

namespace Pritatia.Efi.Resources
{
	/// <summary>
	/// Equality and hashing use Location alone, so two resources with the same Location are equal
	/// whatever their type or read-only flag.
	/// </summary>
	internal abstract class PritatiaResource : IPritatiaResource
	
	{
		/// <summary>
		/// Used in the Null/Invalid types
		/// </summary>
		internal static Uri SafeUri = new Uri(Uri.UriSchemeFile + Uri.SchemeDelimiter + "127.0.0.1");

		/// <summary>
		/// An invalid resource.
		/// </summary>
		internal static PritatiaResource NullResource = new NullResource();

		#region Properties

		/// <summary>
		/// Returns true if the resource is available.
		/// </summary>
		public abstract bool Available { get; }

		/// <summary>
		/// Returns true if the resource supports stream-based operations.
		/// </summary>
		public abstract bool SupportsStreams { get; }

		public bool ReadOnly { get; private set; }

		/// <summary>
		/// Returns the resource type.
		/// </summary>
		public ResourceType ResourceType { get; }

		/// <summary>
		/// Location of the resource.
		/// </summary>
		public virtual Uri Location { get; protected set; }

		#endregion

		#region PritatiaResource Constructors

		/// <summary>
		/// Constructor used to create "invalid" resources in the event the end-user provides us with a bunk Uri.
		/// We don't want to prevent the user from using the rest of the interface. 
		/// </summary>
		protected PritatiaResource(ResourceType type)
		{
			this.ResourceType = type;
			// Location must be non-null here, since Equals and GetHashCode dereference it without
			// a check.
			Location = SafeUri;
			// Resources with no backing location are always read-only.
			ReadOnly = true;
			_openIfNotExists = null;
		}

		/// <summary>
		/// File Location or URI (Pritatia) Constructor
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="readOnly"></param>
		/// <param name="openIfNotExists"></param>
		internal PritatiaResource(Uri uri, bool readOnly, Uri openIfNotExists = null)
		{
			// The type is always Unknown on this path; the location alone identifies the resource.
			ResourceType = ResourceType.Unknown;
			Location = uri;
			_openIfNotExists = openIfNotExists;
			ReadOnly = readOnly;
		}

		#endregion

		#region Abstract Methods

		public abstract bool Remove();

		public abstract Stream TryOpen();

		public abstract Stream Open();

		public abstract Stream Create();

		public abstract void CopyTo(IPritatiaResource target);

		public abstract bool IsNewer(IPritatiaResource target);

		#endregion
		/// <summary>
		/// Resource to open if the current resource does not exist.
		/// </summary>
		protected Uri _openIfNotExists;

		public override bool Equals(object? obj)
		{
			PritatiaResource? hr = obj as PritatiaResource;

			// Only another PritatiaResource can be equal; a null Location here throws.
			return hr != null && this.Location.Equals(hr.Location);
		}
		public override string ToString()
		{
			// Null-conditional operators keep ToString usable when Location or the fallback is
			// null.
			return "PritatiaResource[" + this.Location?.ToString() + "] Available?:" + this.Available.ToString() + " if!Exists:" + this._openIfNotExists?.ToString();
		}

		public override int GetHashCode()
		{
			return Location.GetHashCode();
		}
	}
}
