using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pritatia.Efi.Resources.Paths;

/// <summary>
/// A <see cref="Path"/> is comprised of <see cref="Component"/> objects.
/// </summary>
public class Component
{
	/// <summary>
	/// Strip out the position and annotation from the component.
	/// </summary>
	public string Name { get;}
	/// <summary>Position used to maintain collection order</summary>
	public int Position { get;}
	/// <summary>An optional "free form" description</summary>
	public string Annotation { get; }

	/// <summary>
	/// Parses "!position!name:annotation"; e.g. "!3!Fuel:main" gives Position 3, Name "Fuel",
	/// Annotation "main".
	/// </summary>
	public Component(string name)
	{
		Position = -1;

		// A null name is treated as empty, giving an empty Name and Position -1.
		name = name ?? string.Empty;

		Name = name;

		Match rgx_pos = Regex.Match(name, "^!\\d+!");

		if (rgx_pos.Success)
		{
			// A number too large for int leaves Position at -1 but still strips the prefix.
			if (int.TryParse(name.Substring(1, rgx_pos.Length - 2), out var orderNdx))
			{
				Position = orderNdx;
			}
			Name = name.Substring(rgx_pos.Length);
		}

		// Annotation starts at the first colon, so later colons stay inside it.
		Match rgx_ann = Regex.Match(name, ":.*$");

		if (rgx_ann.Success)
		{
			Annotation = name.Substring(rgx_ann.Index + 1);
			// Name lies between the position prefix and the colon; rgx_pos.Length is 0 when no
			// prefix matched.
			Name = name.Substring(rgx_pos.Length, name.Length - (rgx_ann.Length + rgx_pos.Length));
		}
	}

	/// <summary>
	/// Always emits both the prefix and the colon, even with an empty annotation.
	/// </summary>
	public static string Decorate(string name, int position, string annotation)
	{
		return $"!{position}!{name}:{annotation}";
	}
	
	public override string ToString()
	{
		return Name;
	}
}
