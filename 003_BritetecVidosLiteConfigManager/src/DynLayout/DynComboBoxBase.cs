/*
 * Implements a value-mapped combo box over any IComboBox. SetAttribute fills the item list from
 * value maps, numeric ranges, expressions, disabled and input-only entries, and the stored string
 * m_value is matched against those items to choose the selection. Values arrive through the
 * ValueString setter or through repeated AddValue calls, which switch to a multiple-value state
 * when they differ. Both paths reach SetValueFromSVC and SetValueString with m_init raised, so the
 * selection-changed handler only updates m_undefined. In index mode, UpdateIndexControl raises
 * indexValueChanged after value or selection changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using ControlStatus = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// T must be a reference type implementing IComboBox with a parameterless constructor, because
    /// the parameterless constructor creates its own control with new T().
    /// </summary>
    public class DynComboBoxBase<T> : DynControl<T>, IDynIndexControl where T : class, IComboBox, new()
    {
        /// <summary>
        /// Key that Get uses to return the text of the selected item.
        /// </summary>
        const string selectedtext = "selectedtext";

        #region Properties

        #region Items
        public IList Items
        {
            get
            {
                return DControl.Items;
            }
        }

        #endregion Items
        #region ClassInfo

        /// <summary>
        /// This static lives in a generic class, so each closed type has its own copy. For example,
        /// DynComboBoxBase&lt;DropDownList&gt; and DynComboBoxBase&lt;WebComboBoxControl&gt; each
        /// have one, and GetClassInfo fills each lazily.
        /// </summary>
        private static ClassInfo m_classInfo;

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        #endregion ClassInfo
        #region m_value3
        /// <summary>
        /// This method only returns the cm value,the formatted value is displayed in the desktop app.
        /// </summary>
        public override string ValueString
        {
            get
            {
                try
                {
                    // When a defined selection exists, the getter returns the selected
                    // ValueMapItem's Value. Otherwise, including on any exception or a
                    // non-ValueMapItem entry, it falls back to m_value, so an unmatched value is
                    // still reported.
                    int index = DControl.SelectedIndex;
                    IList items = DControl.Items;
                    if (!m_undefined && index > -1 && items.Count > index && items[index] != null)
                    {
                        ValueMapItem vmi = items[index] as ValueMapItem;
                        if (vmi != null)
                        {
                            return vmi.Value;
                        }
                    }
                }
                catch
                {
                }

                return m_value;
            }
            set
            {
                // Assigning a value ends the multiple-value state and clears any earlier error
                // status before the new value is applied.
                m_multipleValue = false;

                ClearStatus(ControlStatus.Error);

                string prev = m_value;

                m_value = value;
                // While m_init is raised, the selection changes made by SetValueFromSVC reach
                // this_SelectedIndexChanged but are not treated as a user edit.
                m_init++;
                SetValueFromSVC();
                m_init--;
                // Index listeners are notified only when the string actually changes. Reassigning
                // the same value still reselects the item and reloads the state.
                if (prev != value)
                {
                    UpdateIndexControl(true);
                }
               
                SetState(ControlState.Loaded);
                SetToolTip();
            }
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Collects one value per requested source. The first value is stored, and any later
            // value that differs sets MultipleValue. The value is applied only after all
            // RequestCount values have arrived and agree. For example, with RequestCount 3, the
            // values "1","1","1" apply "1" on the third call, while "1","2" switch to the multiple
            // state on the second call and m_value keeps "1".
            string valStr = Convert.ToString(val);
            if (++ReceivedCount == 1)
            {
                m_value = valStr;
            }
            else
            {
                if (m_value != valStr)
                {
                    MultipleValue = true;
                }
            }
            if (!MultipleValue && ReceivedCount == RequestCount)
            {
                m_init++;
                SetValueFromSVC();
                m_init--;
                UpdateIndexControl(true);
                SetState(ControlState.Loaded);
            }
        }

        /// <summary>
        /// The raw stored value, kept even when no item matches it. When it is empty,
        /// SetValueFromSVC selects by DefaultValue instead.
        /// </summary>
        protected string m_value = "";
        /// <summary>
        /// Numeric (start, stop) pairs. They are recorded as single-number pairs for integer
        /// value-map entries and as given for valuemaprange parts, and FormattedRange reads them.
        /// </summary>
        protected List<Tuple<int, int>> m_range = new List<Tuple<int, int>>();
        #endregion m_value3
        #region m_displayMap
        /// <summary>
        /// Fallback value-to-text map, consulted for values that are not among the items.
        /// </summary>
        protected ValueMap m_displayMap = null;
        #endregion m_displayMap
        #region m_init
        /// <summary>
        /// Nesting counter. While it is above zero, selection-changed events caused by code skip
        /// the user-edit handling.
        /// </summary>
        private int m_init = 0;
        #endregion m_init
        #region m_numSelectMode
        /// <summary>
        /// Set by the "control" attribute value "comboboxnumselect" and exposed as IsIndexControl.
        /// </summary>
        private bool m_numSelectMode;
        #endregion m_numSelectMode
        #region m_undefined
        /// <summary>
        /// True when the current value matched no item and the selection was cleared to -1.
        /// m_inputOnly holds entries that TryInputOnly shows only while they are the value being
        /// applied.
        /// </summary>
        protected bool m_undefined = false;
        protected ValueMap m_inputOnly = null;
        protected ValueMap m_toolTipMap = null;
        #endregion m_undefined
        #region MultipleValue
        public override bool MultipleValue
        {
            get
            {
                return m_multipleValue;
            }
            set
            {
                // Any assignment turns the multiple state on, whatever value is assigned. The
                // selection is cleared under m_init and the control is marked loaded. The state is
                // cleared again by the ValueString setter or by a user selection.
                m_init++;
                m_multipleValue = true;
                SetMultipleInternal();
                m_init--;
                SetState(ControlState.Loaded);
            }
        }

        protected virtual void SetMultipleInternal()
        {
            // The base presentation of multiple values is an empty selection; DynComboBox adds
            // text on top of this.
            DControl.SelectedIndex = -1;
        }
        #endregion MultipleValue
        #region IsIndexControl
        public override bool IsIndexControl
        {
            get { return m_numSelectMode; }
        }
        #endregion IsIndexControl


        #endregion Properties

        #region Methods
        #region GetClassInfo

        /// <summary>
        /// Builds the registration info on the first call. Its factories create a desktop
        /// DynComboBox or a WebDynComboBox, regardless of T.
        /// </summary>
        static public ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("combobox");
                m_classInfo.SetProperties(DCProperties.ValueString);
                m_classInfo.createControl = delegate(Attributes a) { return new DynComboBox(new Design.IxdalinStyle2018.DropDownList(a, false)); };
                m_classInfo.createWebControl = delegate(Attributes a) { return new WebDynComboBox(); };
            }
            return m_classInfo;
        }

        #endregion GetClassInfo
        #region GetValue

        public override string GuiValue
        {
            get
            {
                // Translates the stored value into display text. An empty value yields the display
                // text of the item equal to DefaultValue, or the empty string if none matches.
                // Otherwise the item with that value supplies the text, then the display map, and
                // finally the raw value. For example, items "1=One|2=Two" with value "2" give
                // "Two", and value "9" with no display map gives "9".
                string ret = ValueString;
                if (ValueString.Length == 0)
                {
                    foreach (ValueMapItem vmi in SafeItems)
                    {
                        if (DefaultValue == vmi.DisplayString)
                        {
                            ret = vmi.DisplayString;
                            break;
                        }
                    }
                }
                else
                {
                    bool found = false;
                    foreach (ValueMapItem vmi in SafeItems)
                    {
                        if (ValueString.CompareTo(vmi.Value) == 0)
                        {
                            ret = vmi.DisplayString;
                            found = true;
                            break;
                        }
                    }
                    if (!found && (m_displayMap != null))
                    {
                        foreach (ValueMapItem vmi in m_displayMap)
                        {
                            if (vmi.Value == ValueString)
                            {
                                ret = vmi.DisplayString;
                                break;
                            }
                        }
                    }
                }
                return ret;
            }
            set
            {
                // Reverse lookup from display text to value. Empty text picks the item whose
                // display text equals DefaultValue, and text matching no display string is stored
                // as the value itself.
                if (value.Length == 0)
                {
                    foreach (ValueMapItem vmi in SafeItems)
                    {
                        if (DefaultValue == vmi.DisplayString)
                        {
                            ValueString = vmi.Value;
                            return;
                        }
                    }
                }
                else
                {
                    foreach (ValueMapItem vmi in SafeItems)
                    {
                        if (value.CompareTo(vmi.DisplayString) == 0)
                        {
                            ValueString = vmi.Value;
                            return;
                        }
                    }
                }
                ValueString = value;
            }
        }

        #endregion GetValue
        #region SetAttribute

        public override void SetAttribute(string key, string val)
        {
            // The base handles the key first, so keys not listed below are handled only by the
            // base.
            base.SetAttribute(key, val);
            switch (key)
            {
                case "width":
                    {
                        DynSizeTools.SetWidth(val, Control);
                        break;
                    }
                case "inputvaluemap":
                    // Empty or "cm:"-prefixed values are skipped. Other values are translated with
                    // the control's translation context and label, then parsed as "value=text|..."
                    // entries.
                    if (string.IsNullOrEmpty(val) || val.StartsWith("cm:"))
                    {
                    }
                    else
                    {
                        string translated = Translator.Translate(val, Info.TranslationContext, GetLabelSource());
                        m_inputOnly = new ValueMap(translated);
                    }
                    break;
                case "displaymap":
                    if (val.StartsWith("cm:"))
                    {
                    }
                    else
                    {
                        m_displayMap = new ValueMap(Translator.Translate(val, Info.TranslationContext, GetLabelSource()));
                        // The current value is reapplied so that an unmatched value can show text
                        // from the new display map.
                        SetValueFromSVC();
                    }
                    break;
                case "sorted":
                    // Only a WinForms ComboBox has Sorted, so other wrapped controls ignore this
                    // key.
                    if (Control is ComboBox)
                        (Control as ComboBox).Sorted = DynLayoutTools.ToBool(val);
                    break;
                case "valuemap":
                    if (val.StartsWith("cm:"))
                    {
                    }
                    else
                    {
                        SetValueMap(Translator.Translate(val, Info.TranslationContext, GetLabelSource()));
                    }
                    break;
                case "toolTipMap":
                    if (val.StartsWith("cm:"))
                    {
                    }
                    else
                    {
                        SetTooltipMap(Translator.Translate(val, Info.TranslationContext, GetLabelSource()));
                    }
                    break;
                case "valuemaprange":
                    // Appends numbered items such as "1-5|10-12"; see SetValueMapRange.
                    if (val.Length > 0)
                        SetValueMapRange(val);
                    break;
                case "disabledmap":
                    // Affects only the items already present when this attribute is applied.
                    if (val.Length > 0)
                        SetDisabledMap(val);
                    break;
                case "valuemapexpr":
                    if (val.Length > 0)
                        SetValueMapExpr(val);
                    break;
                case "forcevalid":
                    // When forcevalid is on, CheckDefaultItem replaces an unmatched value with the
                    // first item.
                    m_forceValid = DynLayoutTools.ToBool(val);
                    break;
                case "editable":
                    ReadOnly = !DynLayoutTools.ToBool(val);
                    break;
                case "control":
                    // Numeric selection mode also sets the base attribute "protectedenabled" to
                    // "false".
                    if (val == "comboboxnumselect")
                    {
                        m_numSelectMode = true;
                        base.SetAttribute("protectedenabled", "false");
                    }
                    break;
            }
        }

        protected string GetLabelSource()
        {
            // Supplies the label passed to Translator. The result is null when the control has no
            // config node.
            if (Info.ConfigXmlNode == null)
            {
                return null;
            }
            return Info.ConfigXmlNode.Label;
        }
        #endregion SetAttribute
        #region Reset

        public override void Reset()
        {
            // The unmatched flag is cleared before the base reset runs.
            m_undefined = false;
            base.Reset();
        }

        #endregion Reset

        #region FormattedRange

        public string FormattedRange
        {
            get
            {
                // Merges each range with the previous one when they are consecutive in list order,
                // then writes comma-separated text. A pair whose start equals its stop is written
                // as a single number. For example, (1,1),(2,2),(3,3),(7,9) gives "1-3,7-9", and an
                // empty m_range gives "". Ranges that overlap or arrive out of order are not
                // merged.
                StringBuilder sb = new StringBuilder();

                // Look for ranges that are adjacent in the valuerange and offer them as one range.
                // ex: If ranges are 1-3 and 4-7, FormattedRange is 1-7
                int start = m_range.Count > 0 ? m_range[0].Item1 : int.MinValue;
                int end = m_range.Count > 0 ? m_range[0].Item2 : int.MinValue;
                List<Tuple<int, int>> modifiedRange = new List<Tuple<int, int>>();
                for (int i = 0; i < m_range.Count; i++)
                {
                    if (end + 1 == m_range[i].Item1)
                    {
                        end = m_range[i].Item2;
                    }
                    else
                    {
                        if(i != 0)
                            modifiedRange.Add(new Tuple<int, int>(start, end));

                        start = m_range[i].Item1;
                        end = m_range[i].Item2;
                    }

                    if (i == (m_range.Count - 1))
                    {
                        modifiedRange.Add(new Tuple<int, int>(start, end));
                    }
                }

                for (int i = 0; i < modifiedRange.Count; i++)
                {
                    // Pairs are written lowest number first.
                    if (modifiedRange[i].Item1 != modifiedRange[i].Item2)
                    {
                        if (modifiedRange[i].Item1 < modifiedRange[i].Item2)
                        {
                            sb.Append(modifiedRange[i].Item1);
                            sb.Append("-");
                            sb.Append(modifiedRange[i].Item2);
                        }
                        else
                        {
                            sb.Append(modifiedRange[i].Item2);
                            sb.Append("-");
                            sb.Append(modifiedRange[i].Item1);
                        }
                        
                    }
                    else
                    {
                        sb.Append(modifiedRange[i].Item1);
                    }

                    if(i != (modifiedRange.Count - 1))
                        sb.Append(",");
                }

                return sb.ToString();
            }
        }

        #endregion FormattedRange
        #region IdIndex
        public int IdIndex
        {
            get
            {
                // Returns -1 in the multiple state or when the value is not an integer; otherwise
                // it returns the parsed integer.
                if (m_multipleValue)
                    return -1;

                int id = -1;
                if (int.TryParse(ValueString, out id))
                {
                    return id;
                }
                return -1;

            }
        }
        #endregion IdIndex
        #region MaxLength

        public int MaxLength
        {
            get
            {
                return DControl.MaxLength;
            }
            set
            {
                DControl.MaxLength = value;
            }
        }

        #endregion MaxLength



        /// <summary>
        /// Translates text in the "DynComboBox" context.
        /// </summary>
        protected static string tr(string text) { return Translator.Translate("DynComboBox", text); }
        #endregion Methods

        #region Constructor

        /// <summary>
        /// The caller supplies the wrapped control here; the parameterless form creates one with
        /// new T().
        /// </summary>
        public DynComboBoxBase(T control) : base()
        {
            m_control = control;
        }

        public DynComboBoxBase() : base()
        {
            m_control = new T();
        }

        #endregion Constructor
        #region SetValueFromSVC

        protected virtual void SetValueFromSVC()
        {
            // An empty stored value is matched as DefaultValue, or as the empty string when there
            // is no default. m_value itself is not changed. The tooltip is refreshed afterwards.
            if (m_value.Length == 0)
                SetValueString(DefaultValue != null ? DefaultValue : "");
            else
                SetValueString(m_value);

            SetToolTip();
        }

        private void TryInputOnly(string val)
        {
            // Input-only entries appear only while they are the value being applied. The entry
            // equal to val is appended if no item has that value yet. Items whose value matches
            // any other input-only entry are removed. For example, with input-only "0=Off",
            // applying "0" adds "Off", and applying "1" later removes it again.
            List<ValueMapItem> itemsToAlwaysDisplay = new List<ValueMapItem>();
            if (m_inputOnly != null)
            {
                foreach (ValueMapItem item in m_inputOnly)
                {
                    if (item.Value == val)
                    {
                        bool found = false;
                        foreach (ValueMapItem existItem in SafeItems)
                        {
                            if (existItem.Value == item.Value)
                                found = true;
                            if (found)
                                break;
                        }

                        if (!found)
                        {
                            DControl.Items.Add(item);
                        }
                    }
                    else
                    {
                        foreach (ValueMapItem existItem in SafeItems)
                        {
                            if (existItem.Value == item.Value)
                                itemsToAlwaysDisplay.Add(existItem);
                        }
                    }
                }
            }
            foreach (ValueMapItem vmi in itemsToAlwaysDisplay)
            {
                DControl.Items.Remove(vmi);
            }
        }

        protected void SetValueString(string val)
        {
            #region Init
            int index = 0;
            bool found = false;
            #endregion Init
            #region Look For Item
            // The input-only adjustment runs first so that the value can match an input-only
            // entry.
            TryInputOnly(val);
            List<ValueMapItem> safeItems = SafeItems;
            for (; index < safeItems.Count; index++)
            {
                ValueMapItem vmi = safeItems[index];
                // Items with an Expression are matched by evaluating it instead of comparing
                // strings. "$value" is replaced by val, the text is reduced by
                // RelationalExpression, and the result is tested by BoolExpression.
                if(vmi.Expression.Length > 0)
                {
                    string expr = vmi.Expression.Replace("$value", val);
                    try
                    {
                        expr = Britetec.VidosLite.ConfigManager.Utility.RelationalExpression.Calculate(expr);
                    }
                    catch (Britetec.VidosLite.ConfigManager.Utility.RelationalExpressionException e)
                    {
                        // A failing expression is logged and ends the lookup at once. m_undefined
                        // and the current selection stay as they were, and CheckDefaultItem is
                        // skipped.
                        CmLog.Log(LoggingType.Error, "DynComboBox.ValueString: RelationalExpression " + e.Message);
                        return;
                    }


                    try
                    {
                        if (Britetec.VidosLite.ConfigManager.Utility.BoolExpression.Calculate(expr))
                        {
                            DControl.SelectedItem = vmi;
                            DControl.SelectedIndex = index;
                            found = true;
                            break;
                        }
                        // A false expression moves on to the next item without falling through to
                        // the plain string comparison.
                        continue;
                    }
                    catch (Britetec.VidosLite.ConfigManager.Utility.BoolExpressionException e)
                    {
                        CmLog.Log(LoggingType.Error, "DynComboBox.ValueString: BoolExpression " + e.Message);
                        return;
                    }
                }

                if (val.CompareTo(vmi.Value) == 0)
                {
                    DControl.SelectedItem = vmi;
                    DControl.SelectedIndex = index;
                    found = true;
                    break;
                }
            }
            #endregion Look For Item

            #region Undefined
            // An unmatched value clears the selection, but m_value keeps the unmatched string.
            m_undefined = !found;
            if (m_undefined)
            {
                DControl.SelectedIndex = -1;
            }

            CheckDefaultItem();

            #endregion Undefined
        }

        // Check by default if the value is not in the combobox items
        private void CheckDefaultItem()
        {
            // The warning requires the check flag, a single non-empty value with no matching item,
            // a loaded state, a non-empty list and a control that is not always disabled.
            if (UnexpectedValueCheck && !MultipleValue && !string.IsNullOrEmpty(m_value) && m_undefined
                && State == ControlState.Loaded && DControl.Items.Count > 0 && DControl.SelectedIndex >= -1 && !AlwaysDisabled)
            {
                SetStatus(ControlStatus.Warning, tr("Unexpected value"));
            }

            if (!m_forceValid || !m_undefined || DControl.Items.Count == 0)
                return;

            if (MultipleValue)
            {
                return;
            }

            ValueMapItem vmi = DControl.Items[0] as ValueMapItem;

            // With forcevalid on, the first item is selected through SetValueString but m_value is
            // not changed. ValueString then reports the first item's value while m_value still
            // holds the unmatched one.
            SetValueString(vmi.Value);
        }

        int GenerateNewIntKey(int index)
        {
            // Returns the smallest integer at or above index that no item uses as its display
            // text, recursing one step for each taken number. For example, display texts "1" and
            // "2" with index 1 give 3.
            bool found = false;
            foreach (ValueMapItem vmi in SafeItems)
            {
                int number;
                if(int.TryParse(vmi.DisplayString, out number) && number == index)
                {
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                return index;
            }
            else
            {
                return GenerateNewIntKey(++index);
            }
        }

        #endregion SetValueFromSVC
        #region SelectedIndexChanged
        /// <summary>
        /// Raised by UpdateIndexControl, only in index mode.
        /// </summary>
        public event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged;

        #endregion SelectedIndexChanged
        #region SetDisabledMap

        public void SetDisabledMap(string map)
        {
            // The map is a "|"-separated list of values. Each existing item is enabled unless its
            // value is listed, and items added later keep their own Enabled state.
            string[] values = map.Split("|".ToCharArray());
            for (int i = 0; i < DControl.Items.Count; i++)
            {
                ValueMapItem vmi = DControl.Items[i] as ValueMapItem;
                vmi.Enabled = !values.Contains(vmi.Value);
            }
        }

        #endregion SetDisabledMap
        #region SetTooltipMap

        public void SetTooltipMap(string map)
        {
            // Ignored while frozen or when no map is given.
            if (State == ControlState.Freeze ||
                DControl == null || DControl.Items == null || map == null)
                return;

            m_toolTipMap = new ValueMap(map);
            DControl.SetTooltipMap(m_toolTipMap);
        }

        #endregion SetTooltipMap
        #region SetValueMap

        public void SetValueMap(string valueMap)
        {
            if (State == ControlState.Freeze ||
                DControl == null || DControl.Items == null || valueMap == null)
                return;

            // Remembers the current value, using the raw m_value when it is unmatched. It then
            // rebuilds the list from "value=text|..." and records each integer value as a
            // single-number range. Finally it reselects the remembered value. For example, map
            // "1=One|2=Two" with value "2" selects index 1.
            string currentValue = m_undefined ? m_value : ValueString;
            DControl.Items.Clear();
            m_range.Clear();

            ValueMap vm = new ValueMap(valueMap);
            int index = -1;
            DControl.BeginUpdate();

            // Input-only handling runs on the emptied list, so a matching input-only entry ends up
            // before the map items.
            TryInputOnly(currentValue);


            for (int i = 0; i < vm.Count; i++)
            {
                ValueMapItem vmi = vm[i];
                int value = 0;

                if (vmi.Value != null && int.TryParse(vmi.Value, out value))
                {
                    m_range.Add(Tuple.Create(value, value));
                }

                if (vmi.Value != null)
                    DControl.Items.Add(vmi);
            }

            for (int i = 0; i < DControl.Items.Count; i++)
            {
                if ((DControl.Items[i] as ValueMapItem).Value == currentValue)
                {
                    index = i;
                    break;
                }
            }

            m_init++;
            // In index mode with no control ID, an unmatched value falls back to the first item.
            if (IsIndexControl && string.IsNullOrEmpty(Info.ID) && index == -1)
            {
                index = 0;
            }
            m_undefined = index < 0;
            if (!m_undefined)
                DControl.SelectedIndex = index;
            // The selection is cleared again when several values were received, because the
            // reselection above would otherwise show one of them.
            if (MultipleValue)
            {
                SetMultipleInternal();
            }

            m_init--;
            DControl.EndUpdate();
        }

        #endregion SetValueMap
        #region SetValueMapRange

        private void SetValueMapRange(string valueMapRange)
        {
            if (valueMapRange.Length == 0) return;

            int start = 0, stop = 0;
            // Unlike SetValueMap, this keeps the existing items and recorded ranges and appends to
            // them.
            string currentValue = m_undefined ? m_value : ValueString;
            int index = -1;
            string[] ranges = valueMapRange.Split("|".ToCharArray());
            foreach (string range in ranges)
            {
                // Each part must be "start-stop". Malformed parts show an error dialog and are
                // skipped. For example, "1-3|5-5" adds "1","2","3","5" and records (1,3),(5,5). A
                // negative bound splits into more than two parts and is rejected.
                string[] values = range.Split("-".ToCharArray());
                if (values.Length != 2 || values[0].Length == 0 || values[1].Length == 0)
                {
                    ShowErrorDialog("Error set value map range. Value: '" + range + "'\n2 parameters was expected.");
                    continue;
                }
                try
                {
                    start = Convert.ToInt32(values[0]);
                }
                catch (Exception e)
                {
                    ShowErrorDialog("Error set value map range. Value: '" + range + "'\n" + e.Message);
                    continue;
                }
                try
                {
                    stop = Convert.ToInt32(values[1]);
                }
                catch (Exception e)
                {
                    ShowErrorDialog("Error set value map range. Value: '" + range + "'\n" + e.Message);
                    continue;
                }
                if (start > stop)
                {
                    ShowErrorDialog("Error set value map range. Value: '" + range + "'\nStart value is larger than stop value.");
                    continue;
                }
                m_range.Add(Tuple.Create(start, stop));
                DControl.BeginUpdate();
                for (int i = start; i <= stop; i++)
                {
                    string data = i.ToString();
                    DControl.Items.Add(new ValueMapItem(data, data));
                    if(data == currentValue)
                    {
                        // Only the items added here are compared with the current value.
                        index = DControl.Items.Count - 1;
                    }
                }
                DControl.EndUpdate();
            }

            m_init++;
            if (IsIndexControl && string.IsNullOrEmpty(Info.ID) && index == -1)
            {
                index = 0;
            }
            m_undefined = index < 0;
            if (!m_undefined)
                DControl.SelectedIndex = index;
            if (MultipleValue)
            {
              SetMultipleInternal();
            }
            m_init--;
        }
        #endregion SetValueMapRange
        #region SetValueMapExpr
        protected void SetValueMapExpr(string valueMapExpr)
        {
            if (valueMapExpr.Length == 0) return;

            // Takes ";"-separated "value:expression" pairs. Each expression is attached to the
            // first item with that value, and values that match no item are ignored. An expression
            // containing ":" splits into more parts and is rejected.
            string[] exprs = valueMapExpr.Split(";".ToCharArray());
            foreach (string expr in exprs)
            {
                string[] parts = expr.Split(":".ToCharArray());
                if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
                {
                    ShowErrorDialog("Error set value map expression. Value: '" + expr + "'\n2 parameters was expected.");
                    continue;
                }
                foreach (ValueMapItem vmi in SafeItems)
                {
                    if (vmi.Value == parts[0])
                    {
                        vmi.Expression = parts[1];
                        break;
                    }
                }

            }

        }
        #endregion SetValueMapExpr

        #region GetValueMap
        private List<ValueMapItem> SafeItems
        {
            get
            {
                // Returns a fresh list of the entries that are ValueMapItem, skipping nulls and
                // other types. Callers can therefore add or remove DControl.Items while looping
                // over it.
                List<ValueMapItem> items = new List<ValueMapItem>();

                for (int i = 0; i < DControl.Items.Count; i++)
                {
                    if (DControl.Items[i] != null)
                    {
                        ValueMapItem item = DControl.Items[i] as ValueMapItem;
                        if (item != null)
                            items.Add(item);
                    }

                }

                return items;
            }
        }

        private void UpdateIndexControl(bool useValueMap = false)
        {
            if (IsIndexControl)
            {
                string selectedItemVal = null;

                // The candidate is the selected item's value when there is a valid selection and
                // either useValueMap is false or the control has no ID. Otherwise it is m_value.
                if ((!useValueMap || string.IsNullOrEmpty(Info.ID)) && DControl.SelectedIndex < DControl.Items.Count && DControl.SelectedIndex >= 0)
                {
                    selectedItemVal = (DControl.Items[DControl.SelectedIndex] as ValueMapItem).Value;
                }
                else
                    selectedItemVal = m_value;

                int id;
                // An unmatched integer value is reapplied through SetSelectedItem, which sets
                // ValueString again.
                if (!MultipleValue && selectedItemVal != null && int.TryParse(selectedItemVal, out id) && m_undefined)
                {
                    SetSelectedItem(selectedItemVal);
                }

                if (indexValueChanged != null)
                    indexValueChanged(this, ValueChangedAction.Changed, new System.ComponentModel.CancelEventArgs());
            }
        }

        public void SetSelectedItem(string value = null)
        {
            // With items present, a null value means the first item's value. With an empty list,
            // the value is applied only after all requested values have arrived and only outside
            // the multiple state.
            if (DControl.Items.Count > 0)
            {
                if (value == null)
                    value = (DControl.Items[0] as ValueMapItem).Value;

                if (value != null)
                    ValueString = value;
            }
            else if (value != null && ReceivedCount == RequestCount && !m_multipleValue)
            {
                ValueString = value;
            }

            SetState(ControlState.Loaded);
        }

        public string GetValueMap()
        {
            // Produces the same "value=text|..." format that ValueMap parses, for example
            // "1=One|2=Two". An empty list gives "".
            string res = "";
            foreach (ValueMapItem vmi in SafeItems)
            {
                if (res.Length > 0)
                    res += "|";
                res += vmi.Value + "=" + vmi.DisplayString;
            }
            return res;
        }

        #endregion GetValueMap
        #region Get
        public override object Get(string key)
        {
            switch (key)
            {
                case "valuemap":
                    return GetValueMap();
                case "itemscount":
                    // "itemscount" and "vmfirstkey" report 0 and "" for an empty list.
                    return Items != null ? Items.Count : 0;
                case "vmfirstkey":
                    if (DControl.Items.Count > 0)
                        return (DControl.Items[0] as ValueMapItem).Value;
                    else
                        return "";
                case selectedtext:
                    if (DControl.SelectedItem != null)
                        return DControl.SelectedItem.ToString();
                    else
                        return "";
                default:
                    return base.Get(key);
            }
        }
        #endregion Get

        protected virtual void this_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Events are ignored while the control is frozen.
            if (State == ControlState.Freeze || DControl == null)
                return;

            // m_undefined follows the selection even during updates made by code. Only a change
            // with m_init at zero clears the multiple state, marks the value changed and notifies
            // listeners.
            m_undefined = DControl.SelectedIndex == -1;

            if (m_init > 0)
            {
                return;
            }

            m_multipleValue = false;
            IsValueChanged = true;
            UpdateIndexControl(false);

            SetToolTip();
        }


        private void SetToolTip()
        {
            if (m_toolTipMap != null)
            {
                // The tooltip is looked up by the display text from GuiValue, not by the stored
                // value. When nothing matches, the previous tooltip stays.
                var item = m_toolTipMap.FirstOrDefault(i => i.Value == GuiValue);
                if (item != null)
                {
                    SetToolTip(item.DisplayString, Control, true);
                }
            }
        }

        /// <summary>
        /// Set by the "forcevalid" attribute and read by CheckDefaultItem.
        /// </summary>
        private bool m_forceValid;
        #region ShowErrorDialog
        private void ShowErrorDialog(string msg)
        {
            // The message is prefixed with the control ID, and with the cid when one is set, so
            // the failing layout entry can be located.
            string prefix = "";
            if (Info != null)
            {
                prefix = "Control id: '" + Info.ID + "'";
                if (Info.ControlID.Length > 0)
                    prefix += " cid: '" + Info.ControlID + "'";
                prefix += "\n";
            }
            Dialogs.TopMostMessageBox.Show(prefix + msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion ShowErrorDialog
    }
}
