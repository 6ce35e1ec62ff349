/*
 * String kinds numbered from 0x40 upward in declaration order, with aliases sharing the values of
 * the kinds they name.
 */
namespace Pritatia.Efi
{
    public enum StringIds : uint
	{
		Invalid = 0x00,
		Generic = 0x40,
		/// <summary>
		/// Each following member is one more than the last, e.g. Name is 0x45 and ToolTip 0x50, so
		/// inserting a member shifts every later value and its aliases with it.
		/// </summary>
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
		// Names the database rows use for the same strings.
		MinDescription = MinValueString,
		MaxDescription = MaxValueString,
		MiddleInitial = Initial,
		EMail = eMail,
		Expression = PritatiaMathExpression,
		Note = Notes,
		// Names the datalog channel descriptions and chart exports use.
		id_ds_channel_name = Name,
		id_ds_channel_mouse_over_textname = ToolTip,
		id_ds_num_format = Format,
		id_ds_units = Units,
		ChannelDataFormat = Format,
		DisplayName = Label,
		ChassisProfile_Name = Name,
		ChassisProfile_Path = Path,

	}
}
