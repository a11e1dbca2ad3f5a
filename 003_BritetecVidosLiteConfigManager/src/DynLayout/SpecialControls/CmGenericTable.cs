/*
 * Manages a table whose rows are keyed by string, with each row mapping column names to string
 * values. Loading resets the manager, builds five sample rows and hands them to Set under the key
 * "Itmes". Set deep-copies the rows and rebuilds the GUI. The rebuild writes a value map of the
 * row keys into the first registered "valuemap" attribute that mentions this control's ID. It then
 * pushes each cell into its slave control and raises a value-received event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmGenericTable : DynControlManager<Object>
    {
        /// <summary>
        /// Built lazily on the first GetClassInfo call and shared by every instance.
        /// </summary>
        static private ClassInfo m_classInfo;

        private TableCollection m_tableCollection = new TableCollection();

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Clearing the flag marks the change as handled before the key is parsed.
            iDynControl.IsValueChanged = false;
            string key = GetKey(iDynControl);
            CmTarget targetKey = ControlManagerTools.Parse(key);
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmGenericTable();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmGenericTable();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmGenericTable");
                // Desktop and web creation both use the same factory, which ignores the passed
                // attributes.
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            // Reset empties the held collection, so rows from a previous load never carry over.
            Reset();

            BeginLoad();

            TableCollection itms = new TableCollection();
            // Builds rows keyed "0" to "4", each with a "Receiver" column and an empty "Remove"
            // column.
            for (int i = 0; i < 5; i++)
            {
                TableRowItem t = new TableRowItem();
                // The row is stored by reference, so the cells added below still show up in the
                // collection.
                itms.AddRow(i.ToString(), t);
                t.Items.Add("Receiver", "email@domain.com");
                t.Items.Add("Remove", "");
            }

            EndLoad();

            Set("Itmes", itms);
        }

        public override void Set(string key, Object val)
        {
            // The base class stores every key; only "Itmes" with an exact TableCollection type
            // (not a subclass) rebuilds the table, and null returns after storing.
            base.Set(key, val);

            if (key == "Itmes")
            {
                if (val == null)
                    return;
                if (val.GetType() == typeof(TableCollection))
                {
                    TableCollection tableCollection = (TableCollection)val;
                    // Working on a clone means later changes to the caller's collection do not
                    // reach this manager.
                    m_tableCollection = tableCollection.Clone();
                    InitGUI();
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            m_tableCollection.Clear();
        }

        public CmGenericTable()
        {
            m_control = new Object();
        }

        private void InitGUI()
        {
            SuspendLayout();

            // The value map lists row keys in the dictionary's enumeration order.
            ValueMapCreator valueMapCreator = new ValueMapCreator();
            foreach (KeyValuePair<string, TableRowItem> item in m_tableCollection.Items)
            {
                valueMapCreator.Add(item.Key);
            }
            // For a ControlID of "tbl", the search string is ":tbl:".
            string searchString = ":" + this.Info.ControlID + ":";
            bool found = false;
            // Once one attribute is updated, both loops stop, so at most one target receives the
            // map.
            foreach (var value in m_registredAttibutesByKey)
            {
                if (found)
                    break;
                foreach (AttributeInfo attributeInfo in value.Value)
                {
                    string valueMap;
                    if (
                        (attributeInfo.AttributeName == "valuemap")
                        && (attributeInfo.TargetIDynControl.Info.ConfigXmlNode.Attributes.TryGetValue("valuemap", out valueMap))
                        && (valueMap.Contains(searchString))
                    )
                    {
                        attributeInfo.TargetIDynControl.SetAttribute(attributeInfo.AttributeName,
                           valueMapCreator.Create(0));

                        found = true;
                        break;
                    }
                }
            }

            foreach (KeyValuePair<string, TableRowItem> item in m_tableCollection.Items)
            {
                foreach (KeyValuePair<string, string> subitem in item.Value.Items)
                {
                    // Slave names join the row and column keys; row "2", column "Receiver"
                    // addresses slave "2.Receiver".
                    this.GetSlave(item.Key + "." + subitem.Key).ValueString = subitem.Value;
                }
            }
            ResumeLayout();

            // Listeners are notified only after layout resumes and all slaves hold their values.
            SendEventValueReceived();
        }

        public class TableCollection
        {
            public Dictionary<string, TableRowItem> Items { get; set; } = new Dictionary<string, TableRowItem>();

            /// <summary>
            /// Unlike Dictionary.Add, a duplicate key replaces the existing row instead of
            /// throwing.
            /// </summary>
            public void AddRow(string key, TableRowItem items)
            {
                if (Items.ContainsKey(key))
                {
                    Items[key] = items;
                    return;
                }
                Items.Add(key, items);
            }

            /// <summary>
            /// Each row is cloned as well, so the copy shares no row dictionaries with the source.
            /// </summary>
            public TableCollection Clone()
            {
                var clone = new TableCollection();
                foreach (var key in this.Items)
                {
                    clone.AddRow(key.Key, key.Value.Clone());
                }
                return clone;
            }

            public void Clear()
            {
                this.Items.Clear();
            }
        }

        public class TableRowItem
        {
            /// <summary>
            /// Dictionary of items containing column name and value.
            /// </summary>
            public Dictionary<string, string> Items = new Dictionary<string, string>();

            /// <summary>
            /// Keys come from a dictionary, so Add cannot meet a duplicate; strings are immutable,
            /// so the copy is independent.
            /// </summary>
            public TableRowItem Clone()
            {
                var clone = new TableRowItem();
                foreach (var key in this.Items)
                {
                    clone.Items.Add(key.Key, key.Value);
                }
                return clone;
            }
        }
    }
}
