/*
 * Backs a date/time picker that keeps its value in its own field and copies it onto the wrapped
 * control when that control is the styled WinForms picker. Values come in as strings through
 * ValueString or AddValue, or as DateTime through Value and Set. Strings are parsed with a format
 * chosen from Format and CustomFormat, and ValueString and GetFormatedDateTime turn the value back
 * into text with the same choice. AddValue gathers one response per request and applies a value
 * only once all of them match; a mismatch raises a multiple-value status instead. A counter mutes
 * the control's change event while code writes the value, so only user edits set IsValueChanged.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Controls.Web;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Microsoft.Web.WebView2.Core;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
   /// <summary>
   /// T is the wrapped control type, created by the parameterless constructor; the WinForms and web
   /// subclasses choose DateTimePicker and WebUserControl.
   /// </summary>
   public class DynDateTimePickerBase<T>
      : DynControl<T>
      , IDynDateTimePicker
      where T : class, new()
   {
      #region Private members
      /// <summary>
      /// This field holds the value itself; Get("Value") and ValueString read it even when no
      /// picker is attached, and it starts at construction time.
      /// </summary>
      private DateTime m_dateTime = DateTime.Now;
      private string m_customFormat = "";
      /// <summary>
      /// Defaults to Time, so parsing and formatting use HH:mm:ss until a format attribute or
      /// CustomFormat changes it.
      /// </summary>
      private DateTimePickerFormat m_dateTimePickerFormat = DateTimePickerFormat.Time;

      /// <summary>
      /// Last string received; in AddValue it holds the first response, which later responses are
      /// compared against.
      /// </summary>
      private string m_svcValue = "";
      /// <summary>
      /// A nesting counter rather than a flag: ValueString raises it and then calls Value, which
      /// raises it again, and the change handler ignores events while it is above zero.
      /// </summary>
      private int m_init;

      /// <summary>
      /// Null whenever DControl is not the styled picker, and then the setters below only update
      /// the fields.
      /// </summary>
      Design.IxdalinStyle2018.DateTimePicker FormsPicker { get { return (DControl as Design.IxdalinStyle2018.DateTimePicker); } }
      #endregion Private members


      #region Public/Prtected members
      /// <summary>
      /// Protected, so instances come from subclasses, which attach their event handlers to the
      /// control created here.
      /// </summary>
      protected DynDateTimePickerBase()
      {
         m_control = new T();
      }

      /// <summary>
      /// Handles edits made in the control: it copies the picker's value into m_dateTime, clears
      /// the multiple-value field and marks the control as changed.
      /// </summary>
      protected void DControl_ValueChanged(object sender, EventArgs e)
      {
         // Writes made by Value and ValueString also land here, and skipping them keeps
         // IsValueChanged for edits the user makes.
         if (m_init > 0)
            return;

         if (m_multipleValue)
            m_multipleValue = false;

         if (FormsPicker != null)
            m_dateTime = FormsPicker.Value;

         IsValueChanged = true;
      }
      protected void FormsPicker_KeyDown(object sender, KeyEventArgs e)
      {
         CheckControlKey(e.KeyCode, this); //Workaround for a windows form bug https://developercommunity.visualstudio.com/content/problem/243085/user-control-what-should-inherit-from-fails-complw.html
      }


      public DateTime Value
      {
         get { return m_dateTime; }
         set
         {
            // Setting Value clears the multiple-value field and sets the state to Loaded, even
            // when no picker exists.
            m_dateTime = value;
            m_multipleValue = false;
            if (FormsPicker != null)
            {
               // Wrapping the write in the counter makes DControl_ValueChanged ignore any change
               // event it raises.
               ++m_init;
               FormsPicker.Value = value;
               --m_init;
            }
            SetState(ControlState.Loaded);
         }
      }

      public DateTimePickerFormat Format
      {
         get { return m_dateTimePickerFormat; }
         set
         {
            m_dateTimePickerFormat = value;
            if (FormsPicker != null)
            {
               FormsPicker.Format = value;
            }
         }
      }
      public string CustomFormat
      {
         get { return m_customFormat; }
         set
         {
            // Any custom format, even an empty one, switches Format to Custom, so later parsing
            // and formatting use CustomFormat.
            m_customFormat = value;
            if (FormsPicker != null)
            {
               FormsPicker.CustomFormat = value;
            }

            //When "CustomFormat" is specified, we need to switch "Format" to "Custom" otherwise the "select name" part will not work as expected
            Format = DateTimePickerFormat.Custom;
         }

      }

      public float FontSize
      {
         get
         {
            if (FormsPicker != null)
               return FormsPicker.Font.Size;
            // Falls back to 10 points when there is no picker to read a font from.
            return 10f;
         }
      }

      public bool ShowUpDown
      {
         // Reads false and ignores writes when there is no picker.
         get { return (FormsPicker != null) ? FormsPicker.ShowUpDown : false; }
         set
         {
            if (FormsPicker != null)
            {
               FormsPicker.ShowUpDown = value;
            }
         }
      }

      public override string ValueString
      {
         get
         {
            // return based on CustomFormat
            return GetFormatedDateTime(Value);
         }
         set
         {
            // The raw string is kept even when it does not parse; Value then keeps its previous
            // date.
            m_svcValue = value;
            m_multipleValue = false;

            ++m_init;

            DateTime dtResult;
            if (TryParseDateTime(m_svcValue, out dtResult))
               Value = dtResult;

            --m_init;
            SetState(ControlState.Loaded);
         }
      }

      public override bool MultipleValue
      {
         get { return m_multipleValue; }
         set
         {
            // Only a real change updates the status and the state; setting the same value twice
            // does nothing.
            if (value != m_multipleValue)
            {
               m_multipleValue = value;
               SetStatus(DynDateTime.s_inconstentTime, value);
               SetState(ControlState.Loaded);
            }
         }
      }
      #endregion Public/Prtected members

      /// <summary>
      /// A generic class has its static fields once per closed type, so the Forms and web pickers
      /// each build their own ClassInfo, both with the same name and factories.
      /// </summary>
      static ClassInfo m_classInfo = null;
      public override ClassInfo ClassInfo
      {
         get { return GetClassInfo(); }
      }
      public static ClassInfo GetClassInfo()
      {
         if (m_classInfo == null)
         {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("datetimepicker");
            m_classInfo.SetProperties(DCProperties.ValueString);
            // The WinForms factory passes the attributes on; the web factory ignores them.
            m_classInfo.createControl = (a) => { return new FormsDynDateTimePicker(a); };
            m_classInfo.createWebControl = (a) => { return new WebDynDateTimePicker(); };
         }
         return m_classInfo;
      }


      public override void SetAttribute(string key, string val)
      {
         // Base attributes are applied first, then width, height and format; a format value not
         // listed leaves Format as it was.
         base.SetAttribute(key, val);
         switch (key)
         {
            case "width": DynSizeTools.SetWidth(val, Control); break;
            case "height": DynSizeTools.SetHeight(val, Control); break;
            case "format":
               switch (val)
               {
                  case "long": Format = DateTimePickerFormat.Long; break;
                  case "short": Format = DateTimePickerFormat.Short; break;
                  case "time":
                     // The time format also turns on ShowUpDown.
                     Format = DateTimePickerFormat.Time; ShowUpDown = true; break;
                  case "custom": Format = DateTimePickerFormat.Custom; break;
               }
               break;
            // Through the CustomFormat setter this also switches Format to Custom.
            case "customformat": CustomFormat = val; break;
         }
      }

      public override object Get(string key)
      {
         // Only these two keys are known; any other key returns null.
         switch (key)
         {
            case "Value": return m_dateTime;
            case "format": return Format.ToString();
         }
         return null;
      }

      public override void Set(string key, object val)
      {
         // The key is ignored: any DateTime becomes the new Value, and values of other types are
         // dropped.
         if (val is DateTime)
         {
            Value = (DateTime)val;
         }
      }

      /// <summary>
      /// Example with RequestCount 3: responses 10:00:00, 10:00:00 and 10:00:00 apply on the third
      /// call; if the second were 10:00:01, MultipleValue turns true and the third call applies
      /// nothing.
      /// </summary>
      public override void AddValue(string id, object val, ValueOptions vo = null)
      {
         if (val == null)
            val = string.Empty; //Workaround

         string asString = val.ToString();
         if (++ReceivedCount == 1)
         {
            m_svcValue = asString;
         }
         else
         {
            // Strings are compared exactly, so two spellings of the same time count as different.
            if (m_svcValue != asString) //We will only accept time as complete value, time itself(hour minute sec) should be a complete value. 
            {
               MultipleValue = true;
            }
         }

         // Nothing is applied until the last expected response has arrived.
         if (!MultipleValue && ReceivedCount == RequestCount)
         {
            m_multipleValue = false;

            DateTime dtResult = DateTime.Now;
            if (!m_multipleValue)
            {
               if (TryParseDateTime(m_svcValue, out dtResult))
                  Value = dtResult;
            }
            // The state becomes Loaded even when parsing fails and Value keeps its old date.
            SetState(ControlState.Loaded);
         }
      }

      public override void Reset()
      {
         base.Reset();
         m_svcValue = ""; //We also need to reset if we do not wait for the next service response
         // After the base reset, the value comes from DefaultValue parsed with CustomFormat when
         // both are set; a parse failure is swallowed and leaves Value unchanged. If either is
         // empty, the value becomes the current time.
         if (!String.IsNullOrEmpty(DefaultValue) && !String.IsNullOrEmpty(CustomFormat))
         {
            try
            {
               Value = DateTime.ParseExact(DefaultValue, CustomFormat, null);
            }
            catch { }
         }
         else
         {
            Value = DateTime.Now;
         }
      }
      /// <summary>
      /// Time gives HH:mm:ss, for example 14:05:09. Long and Short both give day.month.four-digit
      /// year. Custom uses CustomFormat, and an empty custom format yields an empty string.
      /// </summary>
      public string GetFormatedDateTime(DateTime dt)
      {
         string format = CustomFormat;

         // for time
         if (Format == DateTimePickerFormat.Time) 
         {
            // The colon here is the culture's time separator placeholder, so both output and
            // parsing follow the current culture.
            format = "HH:mm:ss";
         }

         // for date
         else if (Format == DateTimePickerFormat.Long || Format == DateTimePickerFormat.Short)
         {
            format = "dd.MM.yyyy";
         }
            
         if (!String.IsNullOrEmpty(format)) return dt.ToString(format);

         return string.Empty;
      }

      /// <summary>
      /// Uses the same choice of format as GetFormatedDateTime, so formatted values parse back.
      /// Returns false for empty input or any mismatch, and callers use result only on true.
      /// </summary>
      private bool TryParseDateTime(string dateTime, out DateTime result)
      {
         result = DateTime.Now; //We use, getDateTime for passing input string fields such as 27/07/2018(string as number, without leading zero': 27/7/2018')  and in this case if custom format (m/d/yyyy)failed to parse, date and time assign to 'When next time service callback happened'.So, when do next service call, today's date will assign to the field irrespective of the value we passed to.                          

         if (string.IsNullOrEmpty(dateTime))
            return false;

         // for time
         string format = null;
         if (Format == DateTimePickerFormat.Time) 
         {
            format = "HH:mm:ss";
         }

         // for date
         if (Format == DateTimePickerFormat.Long)
         {
            format = "dd.MM.yyyy";
         }
         if (Format == DateTimePickerFormat.Short)
         {
            format = "dd.MM.yyyy";
         }

         if (!String.IsNullOrEmpty(format))
         {
            try
            {
               // ParseExact throws on a mismatch, and the catch turns that into a false return,
               // because the custom branch below does not apply to these formats.
               result = DateTime.ParseExact(dateTime, format, null);
               return true;
            }
            catch { }
         }

         // for custom format
         if (Format == DateTimePickerFormat.Custom)
         {
            if (DateTime.TryParseExact(dateTime, CustomFormat, null, DateTimeStyles.None, out result))
            {
               return true;
            }
            // Accepts input that carries only the date part when the custom format contains it,
            // for example custom dd.MM.yyyy HH:mm with input written as dd.MM.yyyy alone.
            if (CustomFormat.Contains("dd.MM.yyyy")) //In some cases
            {
               if (DateTime.TryParseExact(dateTime, "dd.MM.yyyy", null, DateTimeStyles.None, out result))
               {
                  return true;
               }
            }
         }

         return false;
      }
   }
}
