/*
 * Holds one day's schedule as 96 quarter-hour colour ids, optionally tied to a DayTimeEdit that
 * then supplies the enable state and holiday period.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class DayTimeUnits
	{
		public DayTimeUnits()
		{
		}

		public const int Units = 96;

		// 15 minute sections --> 96 sections per 24h day

		public int[] UnitColorId = new int[Units];

		public DayTimeEdit DayTimeEdit;

		public System.Windows.Forms.CheckState State
		{
			get
			{
				// Without an editor, the day counts as enabled.
				if (DayTimeEdit == null)
					return System.Windows.Forms.CheckState.Checked;
				else
					return DayTimeEdit.EnableCheckBox.CheckState;
			}
		}

		HolidaysPeriod m_holidaysPeriod = null;

		public HolidaysPeriod HolidaysPeriod
		{
			get
			{
				// An attached editor's period takes precedence; the stored value is used only when
				// no editor is attached.
				if (DayTimeEdit != null)
					return DayTimeEdit.HolidaysPeriod;
				else
					return m_holidaysPeriod;
			}
			set
			{
				m_holidaysPeriod = value;
			}
		}

		public DayTimeUnits(DayTimeEdit dayTimeEdit, int id, int[] unitColorId)
		{
			DayTimeEdit = dayTimeEdit;

			this.ID = id;

			// A shorter source array is ignored entirely, leaving every entry 0.
			if (unitColorId.Length < Units)
				return;

			for (int i = 0; i < Units; i++)
			{
				this.UnitColorId[i] = unitColorId[i];
			}
		}

		public int ID;

		public int Count
		{
			get
			{
				if (UnitColorId == null)
					return 0;

				return UnitColorId.Length;
			}
		}

		public bool IsMultiple(int index)
		{
			// Out-of-range indexes count as multiple here, and in IsUnset as unset.
			if (index < 0)
				return true;
			if (index >= UnitColorId.Length)
				return true;
			return (UnitColorId[index] == DayTimeEdit.MultipleValue);
		}

		public bool IsUnset(int index)
		{
			if (index < 0)
				return true;
			if (index >= UnitColorId.Length)
				return true;
			return (UnitColorId[index] == DayTimeEdit.UnsetValue);
		}
	}
}
