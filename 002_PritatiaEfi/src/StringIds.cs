namespace Pritatia.Efi
{
    /// <summary>
    /// Values after Generic count up from 0x40 in order, so new entries belong at the end.
    /// </summary>
    public enum StringIds : uint
	{
		Invalid = 0x00,
		Generic = 0x40,
		NameValueColonDelimited,
		Xml,
		Json,
		SerialNumber,
		Name,
		ShortLabel,
		Label,
		Description,
		Notes,
		Format,
		Units,
		UnitPrefix,
		UnitSuffix,
		MinValueString,
		MaxValueString,
		ToolTip,
		Path,
		DbSymbol,
		Uri,
		eMail,
		Address,
		Address2,
		FirstName,
		LastName,
		Initial,
		Username,
		Alias,
		PritatiaMathExpression,
        ShortName,
		Colour,

	}
}
