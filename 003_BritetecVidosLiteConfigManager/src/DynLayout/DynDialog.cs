/*
 * Shows a configured layout in a modal WinForms dialog, registered under the name dialog with no
 * web counterpart. On Show, Create builds content from the configuration child nodes the first
 * time, adds the first one to the form, numbers its tab stops and resolves references. The form is
 * then sized to the content, kept sized as the content changes, and shown modally. Buttons
 * register under a DialogResult name through RegisterControl. A value change from such a button
 * sets the form's DialogResult, which ends ShowDialog and becomes Show's return value. Every
 * attribute is kept in a dictionary for GetAttribute.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.DynLayout;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
   public class DynDialog : DynControl<Form>, IControlManager, IDynControlGroup
   {
      public override ClassInfo ClassInfo
      {
         get { return GetClassInfo(); }
      }
      static public ClassInfo GetClassInfo()
      {
         if (m_classInfo == null)
         {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("dialog");

            m_classInfo.createControl = (attr) => { return new DynDialog(); };
            m_classInfo.createWebControl = (attr) => { return null; };
         }
         return m_classInfo;
      }
      private static ClassInfo m_classInfo = null;



      private string m_title;
      /// <summary>
      /// Never null; empty when no title attribute was set.
      /// </summary>
      private string Title { get { if (string.IsNullOrEmpty(m_title)) return string.Empty; return m_title; } }




      /// <summary>
      /// Only the content control counts as a child; a new list is built on each read and is empty
      /// before Create has run.
      /// </summary>
      public IEnumerable<IDynControl> ChildControls { get { List<IDynControl> ret = new List<IDynControl>(); if (m_content != null) ret.Add(m_content); return ret; } }


      /// <summary>
      /// Maps each DialogResult to the button that produces it; deregistered entries stay in the
      /// map with a null value.
      /// </summary>
      private Dictionary<DialogResult, IDynControl> m_buttons = new Dictionary<DialogResult, IDynControl>();
      /// <summary>
      /// Filled by AddControl and RemoveControl; layout here does not use it.
      /// </summary>
      private List<IDynControl> m_controls = new List<IDynControl>();



      const string dialogResult = "dialogresult";
      Dictionary<string, string> m_attributes = new Dictionary<string, string>();

      /// <summary>
      /// Root control built from the first configuration child; null until Show has run, or for
      /// good if the node has no children.
      /// </summary>
      IDynControl m_content;

      /// <summary>
      /// Fixed-border form without maximise or minimise boxes; its final size comes from
      /// Control_SizeChanged rather than from auto-sizing.
      /// </summary>
      public DynDialog()
      {
         m_control = new Form();
         DControl.Icon = IconManager.CmIcon;
         DControl.BackColor = ColorScheme.DialogBackgroundColor;
         DControl.Height = 100;
         DControl.MinimumSize = new System.Drawing.Size(200, 100);
         DControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
         DControl.Padding = new Padding(0);
         DControl.FormBorderStyle = FormBorderStyle.FixedSingle;
         DControl.MaximizeBox = false;
         DControl.MinimizeBox = false;
         DControl.AutoScroll = false;
         DControl.AutoSize = false;
      }

      /// <summary>
      /// Runs when a registered button reports a value change. Setting a modal form's DialogResult
      /// closes it, so the matching button ends ShowDialog. A None key is skipped.
      /// </summary>
      private void OnButtonChanged(IDynControl control)
      {
         foreach (KeyValuePair<DialogResult, IDynControl> pair in m_buttons)
         {
            if (pair.Key != DialogResult.None && control == pair.Value && DControl != null)
            {
               DControl.DialogResult = pair.Key;
            }
         }
      }

      private bool Create()
      {
         bool ret = false;
         if (m_content == null && Info.ConfigXmlNode.ConfigXmlChildNodes.Count > 0)
         {
            bool dummy = false;
            // dummy only takes the ref flag the factory reports; its value is not read.
            m_content = Info.IDynParentControl.CreateControl(Info.ConfigXmlNode.ConfigXmlChildNodes[0], this, ref dummy, true);
            // Controls after the first are created with this dialog as parent and made visible,
            // but they are not kept here.
            for (int i = 1; i < Info.ConfigXmlNode.ConfigXmlChildNodes.Count; i++)
            {
               IDynControl ctrl = Info.IDynParentControl.CreateControl(Info.ConfigXmlNode.ConfigXmlChildNodes[i], this, ref dummy, true);
               if (ctrl != null)
               {
                  ctrl.Visible = true;
               }
            }
         }

         int tabIdx = 1;//It seems that this tab index starts with 1 not with 0
         // A dialog node with no children leaves m_content null, so it is checked first.
         if (m_content != null && m_content.Control != null && !DControl.Controls.Contains(m_content.Control))
         {
            // True tells Show to size the form to the newly added content.
            ret = true;
            m_content.Control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            m_content.Control.Location = new Point(0);
            m_content.Control.Padding = new Padding(WinUtil.REM_1);
            DControl.Controls.Add(m_content.Control);
            // Example: the content gets 1; direct children Label, TextBox, Button then give
            // TextBox 2 and Button 3, with labels skipped. Only direct children are numbered.
            m_content.Control.TabIndex = tabIdx++;
            //And now loop through all child controls of m_content and add a decente tab idx order
            foreach (Control c in m_content.Control.Controls)
            {
               if (c is System.Windows.Forms.Label)
                  continue;

               c.TabStop = true;
               c.TabIndex = tabIdx++;
            }

            // References between controls are resolved only after the content is on the form.
            Info.IDynParentControl.ResolveControlReferences();
            m_content.Control.ResumeLayout();
         }
         return ret;
      }

      void Control_SizeChanged(object sender, EventArgs e)
      {
         // The form takes the content's right edge plus REM_1 as width and its bottom edge plus
         // REM_2 as height; m_content must already exist, which Show ensures before it hooks this
         // handler.
         Control.Size = new System.Drawing.Size(m_content.Control.Right + WinUtil.REM_1, m_content.Control.Bottom + WinUtil.REM_2);
      }

      public DialogResult Show()
      {
         // A frozen dialog is not shown and returns Ignore.
         if (State == ControlState.Freeze)
            return DialogResult.Ignore;

         DialogResult ret = DialogResult.None;

         DControl.SuspendLayout();

         FormsDynTabPage page = Info.IDynParentControl as FormsDynTabPage;

         Control parent = page != null ? page.TabPage as Control : null;
         // Only dialogs whose parent is a tab page are centered on screen; others keep the form's
         // default start position.
         if (parent != null)
         {
            DControl.StartPosition = FormStartPosition.CenterScreen; //Using "CenterParent" does not work as expected
         }

         DControl.Text = Title;

         // Create runs on every Show but builds content only once; later calls return false
         // because the content is already on the form.
         bool recalc = Create(); 
         DControl.Enabled = true;
         DControl.ResumeLayout();
         if (recalc)
         {
            Control_SizeChanged(this, new EventArgs());
            // Removing the handler before adding it prevents a duplicate subscription.
            m_content.Control.SizeChanged -= new System.EventHandler(this.Control_SizeChanged);
            m_content.Control.SizeChanged += new System.EventHandler(this.Control_SizeChanged);
         }
         // Blocks until the form closes, whether by a registered button or otherwise.
         ret = DControl.ShowDialog();
         return ret;
      }
      public void Close()
      {
         DControl.Close();
      }

      /// <summary>
      /// Only the dialogresult attribute counts. The key must name a DialogResult member such as OK
      /// or Cancel, and Enum.TryParse here is case-sensitive and also accepts numbers. A later
      /// control for the same key replaces the earlier one in the map.
      /// </summary>
      public void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
      {
         DialogResult dlgResult = DialogResult.None;
         if (attibuteName == dialogResult)
         {
            if (Enum.TryParse(key, out dlgResult)) //Convert - if no conversion, it's fine
            {
               if (m_buttons.ContainsKey(dlgResult))
               {
                  m_buttons[dlgResult] = iDynControl;
               }
               else
               {
                  m_buttons.Add(dlgResult, iDynControl);
               }
               iDynControl.valueChanged += OnButtonChanged; //Handle dialog result changes
            }
            // The vertical margin is applied even when the key does not parse.
            if (iDynControl.Control != null)
               iDynControl.Control.Margin = new Padding(0, WinUtil.REM_1, 0, WinUtil.REM_1);
         }
      }

      public void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
      {
         DialogResult dlgResult = DialogResult.None;
         if (attibuteName == dialogResult)
         {
            if (Enum.TryParse(key, out dlgResult)) //Convert - if no conversion, it's fine
            {
               // The handler is removed only if this control is still the one mapped to the key;
               // the entry is set to null, not removed.
               if (m_buttons.ContainsKey(dlgResult) && m_buttons[dlgResult] == iDynControl)
               {
                  m_buttons[dlgResult] = null;
                  iDynControl.valueChanged -= OnButtonChanged; //Handle dialog result changes
               }
            }
         }
      }

      /// <summary>
      /// Returns null for keys that do not parse, keys that are not mapped, and deregistered
      /// entries.
      /// </summary>
      public IDynControl GetSlave(string key)
      {
         IDynControl ret = null;
         DialogResult dlgResult = DialogResult.None;
         if (Enum.TryParse(key, out dlgResult)) //Convert - if no conversion, it's fine
         {
            m_buttons.TryGetValue(dlgResult, out ret);
         }
         return ret;
      }

      public bool IsSlave(IDynControl c)
      {
         return (m_buttons.Values.Contains(c));
      }

      public IEnumerable<IDynControl> GetSlaves(string[] keys = null)
      {
         // Keys are looked up lazily during enumeration; null keys give an empty sequence and
         // unmapped keys are skipped.
         if (keys != null)
            foreach (var key in keys)
            {
               var ctrl = GetSlave(key);
               if (ctrl != null)
               {
                  yield return ctrl;
               }
            }
      }

      #region IControlGroup members

      /// <summary>
      /// For a dialog, the group members below do nothing or return empty results.
      /// </summary>
      public void Load(IDynControl control)
      {

      }

      public List<AttributeInfo> GetRegistredAttibutes(string key)
      {
         return new List<AttributeInfo>();
      }

      public IDynControlGroup GetGroup(string id)
      {
         return null;
      }

      public void AddControlValueByKey(string key, string value)
      {
      }

      public void SetControlVisibleByKey(string key, bool visible, bool hideRow = false)
      {
      }

      public void SetControlVisibleByKey(string[] keys, bool visible)
      {
      }
      #endregion IControlGroup members

      #region IDynControlGroup members
      public void AddControl(IDynControl control)
      {
         m_controls.Add(control);
      }

      public void RemoveControl(IDynControl control)
      {
         if (m_controls.Contains(control))
         {
            m_controls.Remove(control);
         }
      }
      #endregion IDynControlGroup members

      public override void SetAttribute(string key, string val)
      {
         base.SetAttribute(key, val);

         switch (key)
         {
            case "title": m_title = val; break;
         }
         // Every attribute is stored and a later value overwrites an earlier one; title also sets
         // the caption.
         if (m_attributes.ContainsKey(key))
            m_attributes[key] = val;
         else
            m_attributes.Add(key, val);

      }
      public string GetAttribute(string key)
      {
         string s = string.Empty;
         // An unknown key gives an empty string.
         if (!m_attributes.TryGetValue(key, out s))
            s = string.Empty;
         return s;
      }

   }
}
