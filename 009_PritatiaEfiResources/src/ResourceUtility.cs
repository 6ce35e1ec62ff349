/*
 * Maps a ResourceType to a subdirectory name and builds paths of the form user profile,
 * ".pritatia", type directory, optional subfolder, which the helpers use to list, test for or open
 * resource files. A resource file is named by its PritatiaUUID's ToString.
 */
using System;
using System.Collections.Generic;

namespace Pritatia.Efi.Resources
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	/// <summary>
	/// Every resource lives under the user profile folder, in ".pritatia", then the type's
	/// directory, then an optional subfolder.
	/// </summary>
	public class ResourceUtility
	{
		/// <summary>
		/// Only Ux is mapped; any other type throws NotImplementedException, and so does every
		/// helper below.
		/// </summary>
		public static string GetDirectory(ResourceType resourceType)
		{
			switch (resourceType)
			{
				case ResourceType.Ux:
					return "ux";
				default:
					throw new NotImplementedException($"GetDirectory({resourceType})");
			}
		}
		/// <summary>
		/// Returns full paths of files directly in the folder, not in subfolders;
		/// Directory.EnumerateFiles throws if the folder is missing.
		/// </summary>
		public static IEnumerable<string> EnumerateResources(ResourceType resourceType, string subfolder = null)
		{
			var hashPath = GetDirectory(resourceType);

			var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pritatia", hashPath);

			if (!string.IsNullOrEmpty(subfolder))
			{
				path = System.IO.Path.Combine(path, subfolder);
			}
			return Directory.EnumerateFiles(path);
		}

		public static bool ResourceExists(ResourceType resourceType, PritatiaUUID id, string subfolder = null)
		{
			var hashPath = GetDirectory(resourceType);

			var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pritatia", hashPath);

			if (!string.IsNullOrEmpty(subfolder))
			{
				path = System.IO.Path.Combine(path, subfolder);
			}
			var fullpath = System.IO.Path.Combine(path, id.ToString());
			return File.Exists(fullpath);
		}
		/// <summary>
		/// The caller owns and must dispose the stream; mode decides whether a missing file is
		/// created or causes an exception.
		/// </summary>
		public static Stream OpenResource(ResourceType resourceType, PritatiaUUID id, FileMode mode, string subfolder = null)
		{
			var hashPath = GetDirectory(resourceType);

			var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pritatia", hashPath);

			if (!string.IsNullOrEmpty(subfolder))
			{
				path = System.IO.Path.Combine(path, subfolder);
			}
			var fullpath = System.IO.Path.Combine(path, id.ToString());
			return File.Open(fullpath, mode);
		}
	}
}
