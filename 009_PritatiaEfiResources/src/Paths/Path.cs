using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pritatia.Efi.Resources.Paths
{
	public class Path
	{
		public const char Separator = '/';
		public const char PositionSeparator = ':';
		public static bool AtRoot(string path)
		{
			return new Path(path).AtRoot();
		}

		public bool AtRoot()
		{
			// An empty path, or one whose first name is empty, counts as root.
			return Components.Length == 0 || string.IsNullOrEmpty(Components[0].Name);
		}

		public static void FromSystemPath(string path, out string pritatiaPath, out string name)
		{
			if (Directory.Exists(path))
			{
				pritatiaPath = path;

			}
			else
			{
				// For a file or a missing path the pritatia path is its parent directory.
				pritatiaPath = System.IO.Path.GetDirectoryName(path);
			}
			name = System.IO.Path.GetFileNameWithoutExtension(path);

			if (!string.IsNullOrEmpty(pritatiaPath))
			{
				// Strips the user profile prefix, then the drive root, then converts separators to
				// '/'.
				pritatiaPath = pritatiaPath.Replace(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), string.Empty);
				if (pritatiaPath.Length > 0)
					pritatiaPath = pritatiaPath.Replace(Directory.GetDirectoryRoot(pritatiaPath), string.Empty); ;
				pritatiaPath = pritatiaPath.Replace(System.IO.Path.DirectorySeparatorChar, Path.Separator);
			}

		}

		/// <summary>
		/// Only a last segment with no name, e.g. "a/b/!2!:note", sets position and annotation.
		/// </summary>
		public static void GetObjectDecorations(string p, out int position, out string annotation)
		{
			var hPath = new Path(p);
			position = hPath.ObjectPosition;
			annotation = hPath.ObjectAnnotation;
		}

		/// <summary>
		/// Position of the object as indicated by the function call.
		/// </summary>
		public int ObjectPosition { get; }
		/// <summary>
		/// Annotation of the object as indicated by the function call.
		/// </summary>
		public string ObjectAnnotation { get; }

		/// <summary>
		/// A single path can be broken into individual <see cref="Component"/> objects e.g.: "/this/is/the/path" -> ["this","is","the","path"]
		/// </summary>
		public Component[] Components { get; }


		public Path(string path)
		{
			// Defaults to -1 when no trailing decoration segment exists.
			ObjectPosition = -1;

			var list = new List<Component>();
			if (!string.IsNullOrEmpty(path))
			{
				string[] strs = path.Split(Separator);

				for (int x = 0; x < strs.Length; x++)
				{
					// Empty segments from leading, trailing or doubled separators are skipped.
					if (!string.IsNullOrEmpty(strs[x]))
					{
						var component = new Component(strs[x]);

						if (!String.IsNullOrEmpty(component.Name))
						{
							list.Add(component);
						}
						else if (x == strs.Length - 1)
						{

							ObjectPosition = component.Position;
							ObjectAnnotation = component.Annotation;
						}
					}
				}
			}
			Components = list.ToArray();
		}

		/// <summary>
		/// Each argument becomes one component; separators inside an argument are not split.
		/// </summary>
		public static Path Combine(params string[] components)
		{
			return new Path(components.Select(c => new Component(c)));
		}
		public Path(IEnumerable<Component> components)
		{
			// This path leaves ObjectPosition at 0 and ObjectAnnotation null.
			Components = components.ToArray();
		}
		/// <summary>
		/// Returns the absolute path.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ToString(0);
		}
		/// <summary>
		/// Return a relative path from the component at <param name="startComponentIndex">startComponentIndex</param>
		/// </summary>
		/// <param name="startComponentIndex"></param>
		/// <returns></returns>
		public string ToString(int startComponentIndex)
		{
			// Uses each component's Name only, so positions and annotations are dropped; a root
			// path gives "/".
			return $"{Path.Separator}{String.Join(Path.Separator.ToString(), Components.Skip(startComponentIndex))}";
		}
	}
}
