/*
 * Defines the string-keyed attribute set that control factories receive, and ClassInfo, which
 * pairs a control name with separate desktop and web factory delegates. CellInfo pairs a tree node
 * with an optional column.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class AttributesClass : Dictionary<string, string>, IAttributesGetter, Attributes
    {
        public AttributesClass() : base() { }

        /// <summary>
        /// Copies each pair of a, so later additions to this set never alter a.
        /// </summary>
        public AttributesClass(Attributes a) : base()
        {
            foreach (var item in a)
            {
                this.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// A missing key yields an empty string rather than an exception.
        /// </summary>
        public string Get(string key)
        {
            if (TryGetValue(key, out var value)) return value;
            return "";
        }

        /// <summary>
        /// True only when the value starts with t or T: true, True and t give true, while 1 or yes
        /// give false. An empty value throws IndexOutOfRangeException.
        /// </summary>
        public bool Get(string key, bool def)
        {
            if (!TryGetValue(key, out var value)) return def;
            return ((value[0] == 't') || (value[0] == 'T'));
        }

        public bool Contains(string key)
        {
            return TryGetValue(key, out var value);
        }
    }

    public class ClassInfo
    {
        public delegate IDynControl CreateControlDelegate(Attributes attributes);

        public CreateControlDelegate createControl;
        public CreateControlDelegate createWebControl;

        private string m_name = "";
        private DCProperties m_properties;

        public string Name
        {
            get { return m_name; }
        }

        public DCProperties Properties
        {
            get { return m_properties; }
        }

        public ClassInfo() { }

        /// <summary>
        /// One factory serves both desktop and web creation.
        /// </summary>
        public ClassInfo(string name, CreateControlDelegate factory)
        {
            m_name = name;
            createControl = createWebControl = factory;
        }

        public ClassInfo(string name, CreateControlDelegate factory, CreateControlDelegate webfactory)
        {
            m_name = name;
            createControl = factory;
            createWebControl = webfactory;
        }

        public void SetName(string name)
        {
            m_name = name;
        }

        public void SetProperties(DCProperties properties)
        {
            m_properties = properties;
        }

        public IDynControl CreateControl(Attributes a)
        {
            if (createControl == null) return null;
            return createControl(a);
        }

        /// <summary>
        /// Returns null when no web factory was given, as with entries registered with an explicit
        /// null.
        /// </summary>
        public IDynControl CreateWebControl(Attributes a)
        {
            if (createWebControl == null) return null;
            return createWebControl(a);
        }
    }

    public class CellInfo
    {
        public DBControls.DBTreeListViewNode Node;
        /// <summary>
        /// -1 is used when no column is supplied.
        /// </summary>
        public int Column = -1;

        public CellInfo(DBControls.DBTreeListViewNode node, int column = -1)
        {
            Column = column;
            Node = node;
        }
    }
}
