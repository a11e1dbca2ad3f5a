/*
 * Maps items to their string values and tracks whether those values differ, so one control can
 * show either the shared value or a multiple marker. SetValue compares each new value with the
 * first entry in enumeration order. Once MultipleValue is true it stays true until Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    using Britetec.VidosLite.ConfigManager.DynLayout;

    public class StringValuePairContainer : Dictionary<object, string>
    {
        public bool MultipleValue = false;

        /// <summary>
        /// Passes the state on to the control: either its multiple flag or the shared Value as
        /// text.
        /// </summary>
        public void Assign(IDynControl dc)
        {
            if (MultipleValue == true)
            {
                dc.MultipleValue = true;
            }
            else
            {
                dc.ValueString = Value;
            }
        }

        public void SetValue(object item,string value)
        {
            if (Count > 0)
            {
                if (value != this.First().Value)
                {
                    MultipleValue = true;
                }
            }
            this[item] = value;
        }

        public string Value
        {
            get
            {
                if (MultipleValue == true)
                {
                    return "<multiple>";
                }
                if (Count > 0)
                {
                    return this.First().Value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// When the control is not showing multiple values, its current text applies to every key.
        /// Otherwise each key gets its own stored value, or an empty string when it has none.
        /// </summary>
        public string Get(object key, IDynControl dc)
        {
            if (dc.MultipleValue == false)
            {
                return dc.ValueString;
            }
            string val;
            if (TryGetValue(key, out val))
            {
                return val;
            }
            return "";
        }

        public void Reset()
        {
            this.MultipleValue = false;
            this.Clear();
        }
    }
}
