/*
 * Converts a recording retention time stored in seconds to and from a pair of GUI fields, a count
 * and a unit range, for seven settings numbered C9R2 through C15R2, with the same four handlers
 * repeated for each one. When values arrive, the OnValuesReceived handler splits the seconds into
 * a count of days (range 1) or hours (range 0), or marks both fields multiple when no split fits.
 * The two OnGuiAction handlers react to an edit of either field by clearing a multiple mark on the
 * other field, flagging the seconds setting as changed and enabling "$buttonset". The OnSave
 * handler joins count and range back into seconds, and writes nothing while either field is still
 * multiple.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
    public partial class ConfigXmlLib : ConfigXmlLibBase {
        //Begin Handler RRT_RANGE_OC975
private void HK_80541FC5626AD75D052164CCCDBBCE0E52C9C975__OnValuesReceived ()
{
	// When MultipleValue reports the seconds setting itself, both GUI fields are marked the same
	// way, so neither shows a single number.
	if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C9R2"))
	{
		SetMultipleValue (new string[] { "RRT_C9R2", "RRT_RANGE_C9R2" });
	}
	else if (ConvertToInt32(Value) == 0)
	{
		// Zero is checked before the modulo tests because 0 % 86400 is also 0 and would otherwise
		// show as zero days with range 1; here it shows as zero hours.
		Set (0, "RRT_C9R2");
		Set (0, "RRT_RANGE_C9R2");
	}
	else if (ConvertToInt32(Value) % 86400 == 0)
	{
		// Days are tried before hours since every multiple of 86400 is also a multiple of 3600;
		// for example 172800 gives count 2 with range 1, not 48 with range 0.
		Set (ConvertToInt32(Value) / 86400, "RRT_C9R2");
		Set (1, "RRT_RANGE_C9R2");
	}
	else if (ConvertToInt32(Value) % 3600 == 0)
	{
		// For example 7200 seconds gives count 2 with range 0.
		Set (ConvertToInt32(Value) / 3600, "RRT_C9R2");
		Set (0, "RRT_RANGE_C9R2");
	}
	else
	{
		// A value that is neither whole days nor whole hours, such as 5400, cannot be shown by the
		// two fields, so both are marked multiple, which also makes the save handler below return
		// early.
		SetMultipleValue ("RRT_C9R2", "RRT_RANGE_C9R2");
	}
}

//End Handler RRT_RANGE_OC975

//Begin Handler CONF_RECORDING_RETENTION_TIME_C9R2
private void HK_F6BABFA338C6EAA3103C8B8C570019C2759CEAD2__OnSave ()
{
	// Saving stops here while either field is still marked multiple, so an undecided pair never
	// overwrites the stored seconds; the GUI handlers below clear the mark on the other field once
	// one field is edited.
	if (MultipleValue("RRT_C9R2") || MultipleValue("RRT_RANGE_C9R2")) return;

	// Only ranges 0 and 1 have a case; any other range leaves the setting and its changed flag
	// untouched.
	switch (ConvertToInt32(Get("RRT_RANGE_C9R2")))
	{
		case 0:
		// Hours to seconds: a count of 5 with range 0 stores 18000.
		Set (ConvertToInt32(Get("RRT_C9R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C9R2");
		SetChanged (true,"CONF_RECORDING_RETENTION_TIME_C9R2");
		break;

		case 1:
		// Days to seconds: a count of 3 with range 1 stores 259200, the reverse of the split made
		// when values are received.
		Set (ConvertToInt32(Get("RRT_C9R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C9R2");
		SetChanged (true, "CONF_RECORDING_RETENTION_TIME_C9R2");
		break;
	}
}

//End Handler CONF_RECORDING_RETENTION_TIME_C9R2

//Begin Handler RRT_C9R2_CHANGED
private void HK_9EA4641AA414BD155E55CD0AB4D790FB76F05119__OnGuiAction ()
{
	// Editing the count while the unit is still multiple sets the unit to hours, so the save
	// handler's early return no longer blocks the write on account of the range.
	if (MultipleValue("RRT_RANGE_C9R2")) Set(0, "RRT_RANGE_C9R2");
	// The seconds setting is flagged changed here although its value is only recomputed at save
	// time.
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C9R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_C9R2_CHANGED

//Begin Handler RRT_RANGE_C9R2_CHANGED
private void HK_7B7E6135829962E233C93878ED3DEB99DBB1F2B5__OnGuiAction ()
{
	// Mirror of the count handler: editing the unit resets a multiple count to zero, so a save
	// made without also editing the count stores zero seconds.
	if (MultipleValue("RRT_C9R2")) Set(0, "RRT_C9R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C9R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_RANGE_C9R2_CHANGED

//Begin Handler RRT_RANGE_N087J
private void HK_2BBC5E7D7FA70278B2CF9EF2212F990580FD97CD__OnValuesReceived ()
{
	// Same split as for C9R2, applied to the C10R2 setting and its count and range fields.
	if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C10R2"))
	{
		SetMultipleValue (new string[] { "RRT_C10R2", "RRT_RANGE_C10R2" });
	}
	else if (ConvertToInt32(Value) == 0)
	{
		Set (0, "RRT_C10R2");
		Set (0, "RRT_RANGE_C10R2");
	}
	else if (ConvertToInt32(Value) % 86400 == 0)
	{
		Set (ConvertToInt32(Value) / 86400, "RRT_C10R2");
		Set (1, "RRT_RANGE_C10R2");
	}
	else if (ConvertToInt32(Value) % 3600 == 0)
	{
		Set (ConvertToInt32(Value) / 3600, "RRT_C10R2");
		Set (0, "RRT_RANGE_C10R2");
	}
	else
	{
		// A remainder below a whole hour leaves both C10R2 fields multiple, and saving C10R2 is
		// then skipped.
		SetMultipleValue ("RRT_C10R2", "RRT_RANGE_C10R2");
	}
}

//End Handler RRT_RANGE_N087J

//Begin Handler CONF_RECORDING_RETENTION_TIME_C10R2
private void HK_DA3E03B910C7B31006E3D1D2BA9CA86973150740__OnSave ()
{
	if (MultipleValue("RRT_C10R2") || MultipleValue("RRT_RANGE_C10R2")) return;

	// Range 0 multiplies the count by 3600 and range 1 by 86400; other ranges write nothing.
	switch (ConvertToInt32(Get("RRT_RANGE_C10R2")))
	{
		case 0:
		Set (ConvertToInt32(Get("RRT_C10R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C10R2");
		SetChanged (true,"CONF_RECORDING_RETENTION_TIME_C10R2");
		break;

		case 1:
		Set (ConvertToInt32(Get("RRT_C10R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C10R2");
		SetChanged (true, "CONF_RECORDING_RETENTION_TIME_C10R2");
		break;
	}
}

//End Handler CONF_RECORDING_RETENTION_TIME_C10R2

//Begin Handler RRT_C10R2_CHANGED
private void HK_A4CEEDC9CC56A379AE6CA414FF0438BC44DCACD2__OnGuiAction ()
{
	if (MultipleValue("RRT_RANGE_C10R2")) Set(0, "RRT_RANGE_C10R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C10R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_C10R2_CHANGED

//Begin Handler RRT_RANGE_C10R2_CHANGED
private void HK_B02F31DC6D560851BD6C07044AEAC543C6ECA476__OnGuiAction ()
{
	// Resets a multiple C10R2 count to zero when the unit is edited, then flags the setting
	// changed.
	if (MultipleValue("RRT_C10R2")) Set(0, "RRT_C10R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C10R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_RANGE_C10R2_CHANGED

//Begin Handler RRT_RANGE_NZ4T5
private void HK_8F5CA0131EA048759927DCD3D8A83DFA8B3584C3__OnValuesReceived ()
{
	// Same handling for C11R2: a multiple setting marks both fields, zero gives count 0 in hours,
	// and whole days are preferred over whole hours.
	if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C11R2"))
	{
		SetMultipleValue (new string[] { "RRT_C11R2", "RRT_RANGE_C11R2" });
	}
	else if (ConvertToInt32(Value) == 0)
	{
		Set (0, "RRT_C11R2");
		Set (0, "RRT_RANGE_C11R2");
	}
	else if (ConvertToInt32(Value) % 86400 == 0)
	{
		Set (ConvertToInt32(Value) / 86400, "RRT_C11R2");
		Set (1, "RRT_RANGE_C11R2");
	}
	else if (ConvertToInt32(Value) % 3600 == 0)
	{
		Set (ConvertToInt32(Value) / 3600, "RRT_C11R2");
		Set (0, "RRT_RANGE_C11R2");
	}
	else
	{
		// Only values that are not whole hours reach this branch, for example 90 seconds.
		SetMultipleValue ("RRT_C11R2", "RRT_RANGE_C11R2");
	}
}

//End Handler RRT_RANGE_NZ4T5

//Begin Handler CONF_RECORDING_RETENTION_TIME_C11R2
private void HK_8C507A871E1E6E1ADF570F29F73C1AB81611933D__OnSave ()
{
	// Skips the C11R2 save while either field is multiple.
	if (MultipleValue("RRT_C11R2") || MultipleValue("RRT_RANGE_C11R2")) return;

	switch (ConvertToInt32(Get("RRT_RANGE_C11R2")))
	{
		case 0:
		Set (ConvertToInt32(Get("RRT_C11R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C11R2");
		SetChanged (true,"CONF_RECORDING_RETENTION_TIME_C11R2");
		break;

		case 1:
		Set (ConvertToInt32(Get("RRT_C11R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C11R2");
		SetChanged (true, "CONF_RECORDING_RETENTION_TIME_C11R2");
		break;
	}
}

//End Handler CONF_RECORDING_RETENTION_TIME_C11R2

//Begin Handler RRT_C11R2_CHANGED
private void HK_FBEBF3285501A44BBEEA75087FADCBC141F993AA__OnGuiAction ()
{
	// Editing the C11R2 count turns a multiple unit into hours before flagging the change.
	if (MultipleValue("RRT_RANGE_C11R2")) Set(0, "RRT_RANGE_C11R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C11R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_C11R2_CHANGED

//Begin Handler RRT_RANGE_C11R2_CHANGED
private void HK_353AB5D88C0ACDCF945B065A5A020D3DB5E34275__OnGuiAction ()
{
	if (MultipleValue("RRT_C11R2")) Set(0, "RRT_C11R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C11R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_RANGE_C11R2_CHANGED

//Begin Handler RRT_RANGE_1ZYC0
private void HK_79CE20C9B2062A8B6CA7DB0773A5129C24566953__OnValuesReceived ()
{
	// Same split for C12R2; 86400 becomes count 1 with range 1 rather than 24 hours.
	if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C12R2"))
	{
		SetMultipleValue (new string[] { "RRT_C12R2", "RRT_RANGE_C12R2" });
	}
	else if (ConvertToInt32(Value) == 0)
	{
		Set (0, "RRT_C12R2");
		Set (0, "RRT_RANGE_C12R2");
	}
	else if (ConvertToInt32(Value) % 86400 == 0)
	{
		Set (ConvertToInt32(Value) / 86400, "RRT_C12R2");
		Set (1, "RRT_RANGE_C12R2");
	}
	else if (ConvertToInt32(Value) % 3600 == 0)
	{
		Set (ConvertToInt32(Value) / 3600, "RRT_C12R2");
		Set (0, "RRT_RANGE_C12R2");
	}
	else
	{
		SetMultipleValue ("RRT_C12R2", "RRT_RANGE_C12R2");
	}
}

//End Handler RRT_RANGE_1ZYC0

//Begin Handler CONF_RECORDING_RETENTION_TIME_C12R2
private void HK_5F9E50431F3B4293B16246C5858EF1A0B025BC70__OnSave ()
{
	if (MultipleValue("RRT_C12R2") || MultipleValue("RRT_RANGE_C12R2")) return;

	switch (ConvertToInt32(Get("RRT_RANGE_C12R2")))
	{
		case 0:
		Set (ConvertToInt32(Get("RRT_C12R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C12R2");
		SetChanged (true,"CONF_RECORDING_RETENTION_TIME_C12R2");
		break;

		case 1:
		// A count of 7 with range 1 stores 604800 seconds for C12R2.
		Set (ConvertToInt32(Get("RRT_C12R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C12R2");
		SetChanged (true, "CONF_RECORDING_RETENTION_TIME_C12R2");
		break;
	}
}

//End Handler CONF_RECORDING_RETENTION_TIME_C12R2

//Begin Handler RRT_C12R2_CHANGED
private void HK_2317178E44E36BBF7E12288F7043D47B2DEBA9D2__OnGuiAction ()
{
	if (MultipleValue("RRT_RANGE_C12R2")) Set(0, "RRT_RANGE_C12R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C12R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_C12R2_CHANGED

//Begin Handler RRT_RANGE_C12R2_CHANGED
private void HK_6BABD3FE7FF6584A72D9C895937D7CC041425D23__OnGuiAction ()
{
	// Resets a multiple C12R2 count to zero when the unit is edited.
	if (MultipleValue("RRT_C12R2")) Set(0, "RRT_C12R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C12R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_RANGE_C12R2_CHANGED

//Begin Handler RRT_RANGE_ST09Y
private void HK_826776CFD73628F5A6E566BCF5084C10209525A3__OnValuesReceived ()
{
	// Same split for C13R2; 3600 becomes count 1 with range 0.
	if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C13R2"))
	{
		SetMultipleValue (new string[] { "RRT_C13R2", "RRT_RANGE_C13R2" });
	}
	else if (ConvertToInt32(Value) == 0)
	{
		Set (0, "RRT_C13R2");
		Set (0, "RRT_RANGE_C13R2");
	}
	else if (ConvertToInt32(Value) % 86400 == 0)
	{
		Set (ConvertToInt32(Value) / 86400, "RRT_C13R2");
		Set (1, "RRT_RANGE_C13R2");
	}
	else if (ConvertToInt32(Value) % 3600 == 0)
	{
		Set (ConvertToInt32(Value) / 3600, "RRT_C13R2");
		Set (0, "RRT_RANGE_C13R2");
	}
	else
	{
		SetMultipleValue ("RRT_C13R2", "RRT_RANGE_C13R2");
	}
}

//End Handler RRT_RANGE_ST09Y

//Begin Handler CONF_RECORDING_RETENTION_TIME_C13R2
private void HK_99582A081063E4A46DE923519F0C011873056884__OnSave ()
{
	// C13R2 is left unwritten while either of its fields is still multiple.
	if (MultipleValue("RRT_C13R2") || MultipleValue("RRT_RANGE_C13R2")) return;

	switch (ConvertToInt32(Get("RRT_RANGE_C13R2")))
	{
		case 0:
		Set (ConvertToInt32(Get("RRT_C13R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C13R2");
		SetChanged (true,"CONF_RECORDING_RETENTION_TIME_C13R2");
		break;

		case 1:
		Set (ConvertToInt32(Get("RRT_C13R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C13R2");
		SetChanged (true, "CONF_RECORDING_RETENTION_TIME_C13R2");
		break;
	}
}

//End Handler CONF_RECORDING_RETENTION_TIME_C13R2

//Begin Handler RRT_C13R2_CHANGED
private void HK_8E081D4B4FC7BBA1F16981484022224A358CA3FD__OnGuiAction ()
{
	if (MultipleValue("RRT_RANGE_C13R2")) Set(0, "RRT_RANGE_C13R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C13R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_C13R2_CHANGED

//Begin Handler RRT_RANGE_C13R2_CHANGED
private void HK_E904CBF4C5AA90C298AEE95B3A85B99342594AD7__OnGuiAction ()
{
	// Editing the C13R2 unit clears a multiple count and enables the button set.
	if (MultipleValue("RRT_C13R2")) Set(0, "RRT_C13R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C13R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_RANGE_C13R2_CHANGED

//Begin Handler RRT_RANGE_NA9M4
private void HK_E0A6C298D951B1A549A45ECF720D84A7284DE37B__OnValuesReceived ()
{
	// Same split for C14R2 into a day or hour count and its range.
	if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C14R2"))
	{
		SetMultipleValue (new string[] { "RRT_C14R2", "RRT_RANGE_C14R2" });
	}
	else if (ConvertToInt32(Value) == 0)
	{
		Set (0, "RRT_C14R2");
		Set (0, "RRT_RANGE_C14R2");
	}
	else if (ConvertToInt32(Value) % 86400 == 0)
	{
		Set (ConvertToInt32(Value) / 86400, "RRT_C14R2");
		Set (1, "RRT_RANGE_C14R2");
	}
	else if (ConvertToInt32(Value) % 3600 == 0)
	{
		Set (ConvertToInt32(Value) / 3600, "RRT_C14R2");
		Set (0, "RRT_RANGE_C14R2");
	}
	else
	{
		SetMultipleValue ("RRT_C14R2", "RRT_RANGE_C14R2");
	}
}

//End Handler RRT_RANGE_NA9M4

//Begin Handler CONF_RECORDING_RETENTION_TIME_C14R2
private void HK_0BC3DB9031357E25B7319AAC16086BECB0DBE674__OnSave ()
{
	if (MultipleValue("RRT_C14R2") || MultipleValue("RRT_RANGE_C14R2")) return;

	switch (ConvertToInt32(Get("RRT_RANGE_C14R2")))
	{
		case 0:
		// A count of 12 with range 0 stores 43200 seconds for C14R2.
		Set (ConvertToInt32(Get("RRT_C14R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C14R2");
		SetChanged (true,"CONF_RECORDING_RETENTION_TIME_C14R2");
		break;

		case 1:
		Set (ConvertToInt32(Get("RRT_C14R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C14R2");
		SetChanged (true, "CONF_RECORDING_RETENTION_TIME_C14R2");
		break;
	}
}

//End Handler CONF_RECORDING_RETENTION_TIME_C14R2

//Begin Handler RRT_C14R2_CHANGED
private void HK_93B34E11C74F24468D3236E5FE0E22E43B171109__OnGuiAction ()
{
	// Editing the C14R2 count sets a multiple unit to hours.
	if (MultipleValue("RRT_RANGE_C14R2")) Set(0, "RRT_RANGE_C14R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C14R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_C14R2_CHANGED

//Begin Handler RRT_RANGE_C14R2_CHANGED
private void HK_B951EF37391F7CD39B0D2841DF91189B12C6F3A6__OnGuiAction ()
{
	if (MultipleValue("RRT_C14R2")) Set(0, "RRT_C14R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C14R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_RANGE_C14R2_CHANGED

//Begin Handler RRT_RANGE_TKUK9
private void HK_32B6631A969E49AEB9CF501DF4021F1C04965ECD__OnValuesReceived ()
{
	// Same split for C15R2, the last setting in the series.
	if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C15R2"))
	{
		SetMultipleValue (new string[] { "RRT_C15R2", "RRT_RANGE_C15R2" });
	}
	else if (ConvertToInt32(Value) == 0)
	{
		Set (0, "RRT_C15R2");
		Set (0, "RRT_RANGE_C15R2");
	}
	else if (ConvertToInt32(Value) % 86400 == 0)
	{
		Set (ConvertToInt32(Value) / 86400, "RRT_C15R2");
		Set (1, "RRT_RANGE_C15R2");
	}
	else if (ConvertToInt32(Value) % 3600 == 0)
	{
		Set (ConvertToInt32(Value) / 3600, "RRT_C15R2");
		Set (0, "RRT_RANGE_C15R2");
	}
	else
	{
		// Values such as 1800 leave both C15R2 fields multiple.
		SetMultipleValue ("RRT_C15R2", "RRT_RANGE_C15R2");
	}
}

//End Handler RRT_RANGE_TKUK9

//Begin Handler CONF_RECORDING_RETENTION_TIME_C15R2
private void HK_DD91CC792D430664BDE31585F3C2166B4524436E__OnSave ()
{
	if (MultipleValue("RRT_C15R2") || MultipleValue("RRT_RANGE_C15R2")) return;

	// Range 0 means hours and range 1 means days for C15R2; any other range skips the write.
	switch (ConvertToInt32(Get("RRT_RANGE_C15R2")))
	{
		case 0:
		Set (ConvertToInt32(Get("RRT_C15R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C15R2");
		SetChanged (true,"CONF_RECORDING_RETENTION_TIME_C15R2");
		break;

		case 1:
		Set (ConvertToInt32(Get("RRT_C15R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C15R2");
		SetChanged (true, "CONF_RECORDING_RETENTION_TIME_C15R2");
		break;
	}
}

//End Handler CONF_RECORDING_RETENTION_TIME_C15R2

//Begin Handler RRT_C15R2_CHANGED
private void HK_63A1F094E82350644F3609BAC5F425B573E0538B__OnGuiAction ()
{
	if (MultipleValue("RRT_RANGE_C15R2")) Set(0, "RRT_RANGE_C15R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C15R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_C15R2_CHANGED

//Begin Handler RRT_RANGE_C15R2_CHANGED
private void HK_0C037A0563E7C8F566FD7AD05D7E5E4B43AB72AB__OnGuiAction ()
{
	// Editing the C15R2 unit resets a multiple count to zero, then flags the setting changed and
	// enables the button set.
	if (MultipleValue("RRT_C15R2")) Set(0, "RRT_C15R2");
	SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C15R2");
	Enable(true, "$buttonset");
}

//End Handler RRT_RANGE_C15R2_CHANGED

    }
}
