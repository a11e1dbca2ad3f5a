using System.Collections.Generic;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// The combination of value-text item lists.
    /// Ex: "1=One|2=Two"
    /// </summary>
    public class ValueMap : List<ValueMapItem>
	{
        #region ValueRange
        /// <summary>
        /// Computed once on first read; later changes to the list are not reflected.
        /// </summary>
        private string m_valueRange;

        public string ValueRange
        {
            get
            {
                if (m_valueRange == null)
                {
                    CalcRage();
                }
                return m_valueRange;
            }
        }
        #endregion ValueRange

        public ValueMap(IEnumerable<ValueMapItem> items) : base(items)
        {
        }

        public ValueMapItem GetItem(string value)
        {
            foreach (ValueMapItem vmi in this)
            {
                if (vmi.Value == value)
                    return vmi;
            }
            return null;
        }

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="format">A string with the valuemap format</param>
		public ValueMap(string format)
		{
			string[] items = format.Split('|');
			// An empty format gives an empty map rather than one empty item.
			if ((items.Length == 1) && (items[0].Length == 0))
				return;
			foreach (string s in items)
			{
				ValueMapItem vmi = new ValueMapItem(s);
                // Entries that yield no value are dropped.
                if (vmi.Value != null)
				    this.Add(vmi);
			}
		}

        /// <summary>
        /// Remove any items that does not have a display string (but a value)
        /// </summary>
        public void RemoveItemsWithoutGuiText()
        {
            int i = Count;
            // Walks backwards so removal does not skip the next item.
            while (--i >= 0)
            {
                if (this[i].DisplayString.Length == 0)
                    this.RemoveAt(i);
            }
        }
        
        private void CalcRage()
		{
			StringBuilder sb = new StringBuilder();
			foreach(ValueMapItem vmi in this)
			{
				if(sb.Length != 0)
				{
					sb.Append(",");
				}
				sb.Append(vmi.DisplayString);
			}
			m_valueRange = sb.ToString();
		}

		/// <summary>
		/// Gets the Text for the supplied value
		/// </summary>
		/// <param name="value">A value</param>
		/// <returns>display string, empty string if none found</returns>
		public string DisplayString(string value)
		{
			foreach (ValueMapItem vmi in this)
			{
				if (vmi.Value == value)
				{
					return vmi.DisplayString;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Finds the closest value to the supplied value.
		/// The comparison is done using the ValueAsDouble property.
		/// </summary>
		/// <param name="val">A value</param>
		public ValueMapItem Nearest(decimal val)
		{
			double d = decimal.ToDouble(val);
			double min = double.MaxValue;
			ValueMapItem vmNearest = null;
			foreach (ValueMapItem vmi in this)
			{
				double val1 = vmi.ValueAsDouble;
				// Items whose value is not numeric are skipped; null is returned when none are
				// numeric.
				if (!double.IsNaN(val1))
				{
					val1 -= d;
					// Squared distance compares like absolute distance; on a tie the earlier item
					// wins.
					double newval = val1 * val1;
					if (newval < min)
					{
						vmNearest = vmi;
						min = newval;
					}
				}
			}
			return vmNearest;
		}
	}
}
