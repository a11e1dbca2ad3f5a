/*
 * A web variant of the combo box that writes its items as XML and lets the selection be set by
 * index. WriteItems emits an "item" element for every entry or a filtered subset, marking the
 * selected one. WriteItemsOnOff reduces the selection to a fixed On/Off pair. SetSelectedIndex
 * stores the chosen item's value and runs the shared selection handler.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Design;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using ControlStatus = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynComboBox : DynComboBoxBase<WebComboBoxControl>
    {
        private static string Item = "item";
        private static string Selected = "selected";
        private static string True = "true";
        private static string On = "On";
        private static string Off = "Off";
        /// <summary>
        /// These are translated once, when the type's static fields are initialized.
        /// </summary>
        private static string TranslatedOn = tr("On");
        private static string TranslatedOff = tr("Off");

        protected static string tr(string text)
        {
            return Translator.Translate("DynComboBox", text);
        }

        protected void WriteItems(XmlWriter xmlWriter, bool onlySelected = false, int specificIndex = -1)
        {
            // An empty list still produces one empty item element.
            if (DControl.Items.Count == 0)
            {
                xmlWriter.WriteStartElement(Item);
                xmlWriter.WriteString(string.Empty);
                xmlWriter.WriteEndElement();
            }
            else
            {
                for (int i = 0; i < DControl.Items.Count; i++)
                {
                    // specificIndex is one-based: 2 writes only the second item, and -1 writes
                    // every item. onlySelected further limits the output to the selected entry.
                    if (specificIndex == -1 || (i + 1) == specificIndex)
                    {
                        if (!onlySelected || i == DControl.SelectedIndex)
                        {
                            xmlWriter.WriteStartElement(Item);
                            if (i == DControl.SelectedIndex)
                                xmlWriter.WriteAttributeString(Selected, True);
                            xmlWriter.WriteString((DControl.Items[i] as ValueMapItem).DisplayString);
                            xmlWriter.WriteEndElement();
                        }
                    }
                }
            }
        }

        protected void WriteItemsOnOff(XmlWriter xmlWriter)
        {
            // Writes two item elements, "On" and "Off". "selected" goes on the one whose raw or
            // translated text equals the selected item's display text. Neither is marked in the
            // multiple state or when nothing is selected.
            Dictionary<string, bool> on_off = new Dictionary<string, bool>() {{On, false},{Off, false}};
            int index = DControl.SelectedIndex;
            //not on if multiple or if nothing is selected
            if (!MultipleValue && index != -1)
            {
                ValueMapItem selected = null;
                if (index != -1 && DControl.Items.Count > index)
                {
                    selected = DControl.Items[index] as ValueMapItem;
                }
                if (selected != null)
                {
                    on_off[On] = selected.DisplayString == TranslatedOn || selected.DisplayString == On;
                    on_off[Off] = selected.DisplayString == TranslatedOff || selected.DisplayString == Off;
                }
            }

            foreach (KeyValuePair<string, bool> itemVal in on_off)
            {
                xmlWriter.WriteStartElement(Item);
                if(itemVal.Value)
                    xmlWriter.WriteAttributeString(Selected, True);
                xmlWriter.WriteString(itemVal.Key);
                xmlWriter.WriteEndElement();
            }
        }

        public void SetSelectedIndex(int index)
        {
            // The index must be valid for the item list. m_value is taken from that item, and the
            // handler is called directly, so the change counts as a user edit when m_init is zero.
            DControl.SelectedIndex = index;
            DControl.SelectedItem = DControl.Items[index];
            m_value = ((ValueMapItem)DControl.SelectedItem).Value;
            this_SelectedIndexChanged(this, new EventArgs());
        }
    }
}
