/*
 * Keeps each channel's stored recording retention time, held in seconds, in step with two editable
 * fields: a count and a unit, where 0 means hours and 1 means days. On receiving values, the
 * seconds are split into a count and a unit, with days preferred when the value divides evenly. On
 * save, the count is multiplied back into seconds and the stored key is flagged changed. The
 * GUI-action handlers reset a leftover multiple-value state in one field to 0 and flag the stored
 * key changed. This matters because save skips a channel while either field is still mixed.
 * Channels repeat this pattern with their own key suffix.
 */
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
		/// <summary>
		/// Writes the C3R1 count back as seconds. If either field holds a multiple-value state, the
		/// fields no longer describe one value, so the stored key is left as it is.
		/// </summary>
		private void HK_9B82B2630838D917460D80CB14E7A798D5219EB0__OnSave()
		{
			if (MultipleValue("RRT_C3R1") || MultipleValue("RRT_RANGE_C3R1"))
				return;
	
			// Only units 0 and 1 are handled; any other unit writes nothing and does not flag the
			// key changed.
			switch (ConvertToInt32(Get("RRT_RANGE_C3R1")))
			{
				case 0: // Hour(s)
					{
						// Example: count 5 with unit 0 stores 5 * 3600 = 18000 seconds.
						Set(ConvertToInt32(Get("RRT_C3R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C3R1");
						// The changed flag is set only after a value was written, so a skipped
						// save or an unknown unit leaves the key's changed state alone.
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C3R1");
					}
					break;
				case 1: // Day(s)
					{
						// Example: count 3 with unit 1 stores 3 * 86400 = 259200 seconds.
						Set(ConvertToInt32(Get("RRT_C3R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C3R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C3R1");
					}
					break;
			}
		}
		
		/// <summary>
		/// If the unit still shows a multiple value, it is reset to 0 (hours), because the save
		/// step refuses to convert while either field is in that state.
		/// </summary>
		private void HK_6492A7287DDEAA1CCA18758C312973CA8792AB77__OnGuiAction()
		{
			if (MultipleValue("RRT_RANGE_C3R1"))
				Set(0, "RRT_RANGE_C3R1");
				
			// The stored key is flagged changed on edit, not only on save, and this happens
			// whether or not a reset was needed.
			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C3R1");
			Enable(true, "$buttonset");
		}

		/// <summary>
		/// Counterpart for the count field: a multiple-value count becomes 0, so after this edit
		/// the count no longer blocks saving.
		/// </summary>
		private void HK_6261ED2DAE2CDFB7DB50FB367AFE0594A1D7DCFF__OnGuiAction()
		{
			if (MultipleValue("RRT_C3R1"))
				Set(0, "RRT_C3R1");

			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C3R1");
			Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Splits the received C4R1 retention seconds into a count and a unit for display; the
		/// tests run in order and the first match wins.
		/// </summary>
		private void HK_377428B10CFE1D2A50A19F185A9C123D8CF2D7B7__OnValuesReceived()
		{
			// A mixed stored key cannot be split into one count, so both display fields show the
			// multiple-value state instead.
			if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C4R1"))
			{
				SetMultipleValue("RRT_C4R1", "RRT_RANGE_C4R1");
				return;
			}

			// Zero is shown as 0 with unit 0, that is 0 hours rather than 0 days.
			if (ConvertToInt32(Value) == 0)
			{
				Set(0, "RRT_C4R1");
				Set(0, "RRT_RANGE_C4R1");
				return;
			}

			// Days are tried before hours, so 86400 shows as 1 day and not 24 hours; 172800 gives
			// count 2 with unit 1.
			if (ConvertToInt32(Value) % 86400 == 0) // Day(s)
			{
				Set(ConvertToInt32(Value) / 86400, "RRT_C4R1");
				Set(1, "RRT_RANGE_C4R1");
				return;
			}

			// Reached only when the value is not a whole number of days: 7200 gives count 2 with
			// unit 0.
			if (ConvertToInt32(Value) % 3600 == 0) // Hours
			{
				Set(ConvertToInt32(Value) / 3600, "RRT_C4R1");
				Set(0, "RRT_RANGE_C4R1");
				return;
			}

			// A value that is neither whole days nor whole hours, such as 5400, cannot be shown by
			// these two fields, so both get the multiple-value state. A save then leaves the
			// stored seconds untouched until a field is edited.
			SetMultipleValue("RRT_C4R1", "RRT_RANGE_C4R1");
		}
		
		private void HK_B518516C4C186F5B756302163428756EDDF11A20__OnSave()
		{
			if (MultipleValue("RRT_C4R1") || MultipleValue("RRT_RANGE_C4R1"))
				return;
	
			switch (ConvertToInt32(Get("RRT_RANGE_C4R1")))
			{
				case 0: // Hour(s)
					{
						// Example: 36 hours stores 129600 seconds. On the next receive, 129600 %
						// 86400 is 43200, so the day test fails and the value shows as 36 hours
						// again.
						Set(ConvertToInt32(Get("RRT_C4R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C4R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C4R1");
					}
					break;
				case 1: // Day(s)
					{
						// Example: 7 days stores 604800 seconds, which a later receive shows as
						// count 7 with unit 1.
						Set(ConvertToInt32(Get("RRT_C4R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C4R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C4R1");
					}
					break;
			}
		}
		
		/// <summary>
		/// Resetting the unit to 0 chooses hours, so a count left over from a mixed selection is
		/// read as hours on save.
		/// </summary>
		private void HK_AEFA2E966FF1461FAB2C90589A7BE5511F0B1793__OnGuiAction()
		{
			if (MultipleValue("RRT_RANGE_C4R1"))
				Set(0, "RRT_RANGE_C4R1");
				
			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C4R1");
			Enable(true, "$buttonset");
		}

		/// <summary>
		/// Resetting a mixed count to 0 means a save stores 0 seconds unless the user enters a new
		/// count.
		/// </summary>
		private void HK_64722B7FC8611AFE317A4D7BBEA26F3E528A5723__OnGuiAction()
		{
			if (MultipleValue("RRT_C4R1"))
				Set(0, "RRT_C4R1");

			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C4R1");
			Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Example: a received value of 1 second is neither whole hours nor whole days, so both
		/// C5R1 fields show the multiple-value state.
		/// </summary>
		private void HK_B79F799577C4272223023166C915AE9B9D891FF2__OnValuesReceived()
		{
			if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C5R1"))
			{
				SetMultipleValue("RRT_C5R1", "RRT_RANGE_C5R1");
				return;
			}

			if (ConvertToInt32(Value) == 0)
			{
				Set(0, "RRT_C5R1");
				Set(0, "RRT_RANGE_C5R1");
				return;
			}

			if (ConvertToInt32(Value) % 86400 == 0) // Day(s)
			{
				Set(ConvertToInt32(Value) / 86400, "RRT_C5R1");
				Set(1, "RRT_RANGE_C5R1");
				return;
			}

			if (ConvertToInt32(Value) % 3600 == 0) // Hours
			{
				Set(ConvertToInt32(Value) / 3600, "RRT_C5R1");
				Set(0, "RRT_RANGE_C5R1");
				return;
			}

			SetMultipleValue("RRT_C5R1", "RRT_RANGE_C5R1");
		}
		
		/// <summary>
		/// A zero count saves 0 seconds in either unit, and a later receive shows that as 0 hours.
		/// </summary>
		private void HK_C01FA20FBAAF63F1644875061E16E4634AD927C1__OnSave()
		{
			if (MultipleValue("RRT_C5R1") || MultipleValue("RRT_RANGE_C5R1"))
				return;
	
			switch (ConvertToInt32(Get("RRT_RANGE_C5R1")))
			{
				case 0: // Hour(s)
					{
						Set(ConvertToInt32(Get("RRT_C5R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C5R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C5R1");
					}
					break;
				case 1: // Day(s)
					{
						Set(ConvertToInt32(Get("RRT_C5R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C5R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C5R1");
					}
					break;
			}
		}
		
		/// <summary>
		/// The unit is reset only when it is mixed; a valid unit is kept as the user chose it.
		/// </summary>
		private void HK_29C08677FC35EEB37556ADEDDFFF22CC9BD43CC1__OnGuiAction()
		{
			if (MultipleValue("RRT_RANGE_C5R1"))
				Set(0, "RRT_RANGE_C5R1");
				
			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C5R1");
			Enable(true, "$buttonset");
		}

		private void HK_CB6E927B1BFB37278C546AD6A7430E42EBD30ECA__OnGuiAction()
		{
			if (MultipleValue("RRT_C5R1"))
				Set(0, "RRT_C5R1");

			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C5R1");
			Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Example: 259200 seconds arrives as count 3 with unit 1.
		/// </summary>
		private void HK_F43FF928E3B12921D6DD12582A5DD5F5C1FC1741__OnValuesReceived()
		{
			if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C6R1"))
			{
				SetMultipleValue("RRT_C6R1", "RRT_RANGE_C6R1");
				return;
			}

			if (ConvertToInt32(Value) == 0)
			{
				Set(0, "RRT_C6R1");
				Set(0, "RRT_RANGE_C6R1");
				return;
			}

			if (ConvertToInt32(Value) % 86400 == 0) // Day(s)
			{
				Set(ConvertToInt32(Value) / 86400, "RRT_C6R1");
				Set(1, "RRT_RANGE_C6R1");
				return;
			}

			if (ConvertToInt32(Value) % 3600 == 0) // Hours
			{
				Set(ConvertToInt32(Value) / 3600, "RRT_C6R1");
				Set(0, "RRT_RANGE_C6R1");
				return;
			}

			SetMultipleValue("RRT_C6R1", "RRT_RANGE_C6R1");
		}
		
		/// <summary>
		/// The stored key is written and flagged even when the converted seconds equal the value
		/// already held.
		/// </summary>
		private void HK_4E8F9625D6CF00E375BF9B7168B51C64ED54D029__OnSave()
		{
			if (MultipleValue("RRT_C6R1") || MultipleValue("RRT_RANGE_C6R1"))
				return;
	
			switch (ConvertToInt32(Get("RRT_RANGE_C6R1")))
			{
				case 0: // Hour(s)
					{
						Set(ConvertToInt32(Get("RRT_C6R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C6R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C6R1");
					}
					break;
				case 1: // Day(s)
					{
						Set(ConvertToInt32(Get("RRT_C6R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C6R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C6R1");
					}
					break;
			}
		}
		
		/// <summary>
		/// Both handlers of a channel flag the same stored key, so editing either field alone marks
		/// the channel for saving.
		/// </summary>
		private void HK_3F84EFA94549B95E23BC1806AD235A28009DB5FD__OnGuiAction()
		{
			if (MultipleValue("RRT_RANGE_C6R1"))
				Set(0, "RRT_RANGE_C6R1");
				
			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C6R1");
			Enable(true, "$buttonset");
		}

		private void HK_BCAB5629B728BD20525FC2F4E06FF8B27F5CCC62__OnGuiAction()
		{
			if (MultipleValue("RRT_C6R1"))
				Set(0, "RRT_C6R1");

			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C6R1");
			Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Example: 10800 seconds shows as count 3 with unit 0.
		/// </summary>
		private void HK_6C9E1682250FE36C8E833754D8DA7838B07D1CCD__OnValuesReceived()
		{
			if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C7R1"))
			{
				SetMultipleValue("RRT_C7R1", "RRT_RANGE_C7R1");
				return;
			}

			if (ConvertToInt32(Value) == 0)
			{
				Set(0, "RRT_C7R1");
				Set(0, "RRT_RANGE_C7R1");
				return;
			}

			if (ConvertToInt32(Value) % 86400 == 0) // Day(s)
			{
				Set(ConvertToInt32(Value) / 86400, "RRT_C7R1");
				Set(1, "RRT_RANGE_C7R1");
				return;
			}

			if (ConvertToInt32(Value) % 3600 == 0) // Hours
			{
				Set(ConvertToInt32(Value) / 3600, "RRT_C7R1");
				Set(0, "RRT_RANGE_C7R1");
				return;
			}

			SetMultipleValue("RRT_C7R1", "RRT_RANGE_C7R1");
		}
		
		/// <summary>
		/// The result depends on the unit at save time, so changing only the unit from hours to
		/// days multiplies the stored seconds by 24.
		/// </summary>
		private void HK_2EAA83CC430D462BFD945A15CB51C98C5E4567E2__OnSave()
		{
			if (MultipleValue("RRT_C7R1") || MultipleValue("RRT_RANGE_C7R1"))
				return;
	
			switch (ConvertToInt32(Get("RRT_RANGE_C7R1")))
			{
				case 0: // Hour(s)
					{
						Set(ConvertToInt32(Get("RRT_C7R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C7R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C7R1");
					}
					break;
				case 1: // Day(s)
					{
						Set(ConvertToInt32(Get("RRT_C7R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C7R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C7R1");
					}
					break;
			}
		}
		
		private void HK_941373F223B720CF49DC38C57BCC86EC00C09791__OnGuiAction()
		{
			if (MultipleValue("RRT_RANGE_C7R1"))
				Set(0, "RRT_RANGE_C7R1");
				
			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C7R1");
			Enable(true, "$buttonset");
		}

		private void HK_4A72F3FEBB2C90E5E9914B33751785EED00C6F57__OnGuiAction()
		{
			if (MultipleValue("RRT_C7R1"))
				Set(0, "RRT_C7R1");

			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C7R1");
			Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Example: 90000 seconds is 25 hours. 90000 % 86400 is 3600, so the day test fails and the
		/// hour test gives count 25 with unit 0.
		/// </summary>
		private void HK_8AE579EA64452262D4FA9FBBD93FDEA5B991B8CE__OnValuesReceived()
		{
			if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C8R1"))
			{
				SetMultipleValue("RRT_C8R1", "RRT_RANGE_C8R1");
				return;
			}

			if (ConvertToInt32(Value) == 0)
			{
				Set(0, "RRT_C8R1");
				Set(0, "RRT_RANGE_C8R1");
				return;
			}

			if (ConvertToInt32(Value) % 86400 == 0) // Day(s)
			{
				Set(ConvertToInt32(Value) / 86400, "RRT_C8R1");
				Set(1, "RRT_RANGE_C8R1");
				return;
			}

			if (ConvertToInt32(Value) % 3600 == 0) // Hours
			{
				Set(ConvertToInt32(Value) / 3600, "RRT_C8R1");
				Set(0, "RRT_RANGE_C8R1");
				return;
			}

			SetMultipleValue("RRT_C8R1", "RRT_RANGE_C8R1");
		}
		
		private void HK_144CBD334804F1CEF0D83FB057C216BE66BA868E__OnSave()
		{
			if (MultipleValue("RRT_C8R1") || MultipleValue("RRT_RANGE_C8R1"))
				return;
	
			switch (ConvertToInt32(Get("RRT_RANGE_C8R1")))
			{
				case 0: // Hour(s)
					{
						Set(ConvertToInt32(Get("RRT_C8R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C8R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C8R1");
					}
					break;
				case 1: // Day(s)
					{
						Set(ConvertToInt32(Get("RRT_C8R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C8R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C8R1");
					}
					break;
			}
		}
		
		private void HK_C15642B348D3360DA3A1F7106CB268662538ACF6__OnGuiAction()
		{
			if (MultipleValue("RRT_RANGE_C8R1"))
				Set(0, "RRT_RANGE_C8R1");
				
			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C8R1");
			Enable(true, "$buttonset");
		}

		private void HK_061FB121E3E6F59F537B2A5A3F4D0A8EDE823EDD__OnGuiAction()
		{
			if (MultipleValue("RRT_C8R1"))
				Set(0, "RRT_C8R1");

			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C8R1");
			Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Example: 3600 seconds shows as count 1 with unit 0.
		/// </summary>
		private void HK_55506C7422ABA245AE7268C288D0891A7969E9AE__OnValuesReceived()
		{
			if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C9R1"))
			{
				SetMultipleValue("RRT_C9R1", "RRT_RANGE_C9R1");
				return;
			}

			if (ConvertToInt32(Value) == 0)
			{
				Set(0, "RRT_C9R1");
				Set(0, "RRT_RANGE_C9R1");
				return;
			}

			if (ConvertToInt32(Value) % 86400 == 0) // Day(s)
			{
				Set(ConvertToInt32(Value) / 86400, "RRT_C9R1");
				Set(1, "RRT_RANGE_C9R1");
				return;
			}

			if (ConvertToInt32(Value) % 3600 == 0) // Hours
			{
				Set(ConvertToInt32(Value) / 3600, "RRT_C9R1");
				Set(0, "RRT_RANGE_C9R1");
				return;
			}

			SetMultipleValue("RRT_C9R1", "RRT_RANGE_C9R1");
		}
		
		private void HK_4C1FE8E9AFF4D3252306849A7B7AA75EB648ED80__OnSave()
		{
			if (MultipleValue("RRT_C9R1") || MultipleValue("RRT_RANGE_C9R1"))
				return;
	
			switch (ConvertToInt32(Get("RRT_RANGE_C9R1")))
			{
				case 0: // Hour(s)
					{
						Set(ConvertToInt32(Get("RRT_C9R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C9R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C9R1");
					}
					break;
				case 1: // Day(s)
					{
						Set(ConvertToInt32(Get("RRT_C9R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C9R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C9R1");
					}
					break;
			}
		}
		
		private void HK_9454A3A4EFDE862EC9735A389DF8032A5B71A693__OnGuiAction()
		{
			if (MultipleValue("RRT_RANGE_C9R1"))
				Set(0, "RRT_RANGE_C9R1");
				
			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C9R1");
			Enable(true, "$buttonset");
		}

		private void HK_3210A0F3396E24BDDFC781298BC7CBC0815C2ADD__OnGuiAction()
		{
			if (MultipleValue("RRT_C9R1"))
				Set(0, "RRT_C9R1");

			SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C9R1");
			Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Example: 1209600 seconds, which is 14 days, shows as count 14 with unit 1.
		/// </summary>
		private void HK_44D468EC8E10674F6AA58267BAC8744E0A2046EC__OnValuesReceived()
		{
			if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C10R1"))
			{
				SetMultipleValue("RRT_C10R1", "RRT_RANGE_C10R1");
				return;
			}

			if (ConvertToInt32(Value) == 0)
			{
				Set(0, "RRT_C10R1");
				Set(0, "RRT_RANGE_C10R1");
				return;
			}

			if (ConvertToInt32(Value) % 86400 == 0) // Day(s)
			{
				Set(ConvertToInt32(Value) / 86400, "RRT_C10R1");
				Set(1, "RRT_RANGE_C10R1");
				return;
			}

			if (ConvertToInt32(Value) % 3600 == 0) // Hours
			{
				Set(ConvertToInt32(Value) / 3600, "RRT_C10R1");
				Set(0, "RRT_RANGE_C10R1");
				return;
			}

			SetMultipleValue("RRT_C10R1", "RRT_RANGE_C10R1");
		}
		
		/// <summary>
		/// Converts the C10R1 fields as the other channels do, writing nothing when either field is
		/// mixed or the unit is neither 0 nor 1.
		/// </summary>
		private void HK_571C774B380354889F57D8A97CFB1AA326DDE467__OnSave()
		{
			if (MultipleValue("RRT_C10R1") || MultipleValue("RRT_RANGE_C10R1"))
				return;
	
			switch (ConvertToInt32(Get("RRT_RANGE_C10R1")))
			{
				case 0: // Hour(s)
					{
						Set(ConvertToInt32(Get("RRT_C10R1")) * 3600, "CONF_RECORDING_RETENTION_TIME_C10R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C10R1");
					}
					break;
				case 1: // Day(s)
					{
						Set(ConvertToInt32(Get("RRT_C10R1")) * 86400, "CONF_RECORDING_RETENTION_TIME_C10R1");
						SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C10R1");
					}
					break;
			}
		}
    }
}
