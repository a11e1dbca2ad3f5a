/*
 * Shows a live object of the running program as a tree of its readable properties and its fields,
 * found by reflection. A drop-down picks the root: the object passed in, or one of several known
 * objects fetched from GlobalState or newly built. Its change handler clears the tree and calls
 * AddObjectToTree. A child that holds an object gets a blank placeholder child and keeps the value
 * in TrailedObject; AddObjectToTree fills that child only when it is expanded, reusing the
 * placeholder as the first child. A pick button hooks this thread's mouse and, on the next
 * left-button release, loads the control under the cursor; a context menu shows, edits or copies
 * the selected node's name, value or type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Reflection;
using DevComponents.AdvTree;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  /// <summary>
  /// Holds its own root object in m_object and rebuilds the whole tree from it whenever the
  /// drop-down handler runs. Static hook state is shared by all instances of the dialog.
  /// </summary>
  public class ObjectBrowserDialog : Form
  {
    /// <summary>
    /// Tree node that keeps the value it shows in Object, so the context menu can view, edit and
    /// copy it. It can also keep a value in TrailedObject that has not been expanded yet.
    /// </summary>
    public class ObjectItemNode : DBTreeListViewNode
    {
      /// <summary>
      /// Set by AddDummyNode to a value whose members are not yet in the tree.
      /// m_treeListView_AfterExpand expands it once and then sets it back to null, so expanding the
      /// node again does not add the members a second time.
      /// </summary>
      private Object m_trailedObject;
      /// <summary>
      /// The value this node stands for. Nodes built by AddObjectAndDummyNodeToTree only get it
      /// through AddDummyNode, so for a null, string or value-type item it stays null and the value
      /// menus stay hidden.
      /// </summary>
      private Object m_object;

      public Object TrailedObject
      {
        get
        {
          return m_trailedObject;
        }
        set
        {
          m_trailedObject = value;
        }
      }

      public Object Object
      {
        get
        {
          return m_object;
        }
        set
        {
          m_object = value;
        }
      }

      public ObjectItemNode(string name)
        : base(name)
      {
      }
    }

    /// <summary>
    /// The order must match the order of the images added to m_imageList in the constructor: Object
    /// is 0 and Property is 1. m_menuEditValue_Click also reads ImageIndex to tell properties from
    /// fields.
    /// </summary>
    public enum IconEn
    {
      Object,
      Property
    }

    /// <summary>
    /// These texts are both the drop-down entries and the case labels in
    /// m_comboBoxObject_SelectedIndexChanged, so an entry selects its case only if its text matches
    /// a constant exactly. GetObjectItem returns three of them.
    /// </summary>
    public class ObjectItems
    {
      public const string Object = "Object";
      public const string Device = "Device";
      public const string SCDevice = "SCDevice";
      public const string IResourceView = "IResourceView";
      public const string IConfigView = "IConfigView";
      public const string DeviceConfigViewDynTabControlSelectedPage = "DeviceConfigView.DynTabControl.SelectedPage";
      public const string DeviceConfigViewDynTabControlSelectedPageDynControls = "DeviceConfigView.DynTabControl.SelectedPage.DynControls";
      public const string LogicDynTabPage = "LogicDynTabPage";
      public const string Settings = "Settings";
      public const string DeviceTypes = "DeviceTypes";
      public const string ConfigManagerMainWindow = "ConfigManagerMainWindow";
      public const string ResourcesDevicesDeviceManager = "Resources.Devices.DeviceManager";
      public const string SystemConfigSystemConfigCollection = "SystemConfig.SystemConfigCollection";
      public const string ConfigXmlCollectionFactory = "ConfigXmlCollectionFactory";
      public const string IxdalinStoreManagerUIConfigControl = "Ixdalin.StoreManagerUI.ConfigControl";
    }

    /// <summary>
    /// Image list for the tree. Index 0 is the object icon and index 1 is the property icon, as
    /// IconEn expects.
    /// </summary>
    ImageList m_imageList = new ImageList();
    /// <summary>
    /// Root object used by the Object and Device entries. It is replaced by the Object property and
    /// by picking with the mouse.
    /// </summary>
    private Object m_object;
    private DBTreeListView m_treeListView;
    /// <summary>
    /// Cap on how many items of one collection are listed. Each list method checks the count before
    /// adding an item, so items 0 through 3000 (3001 in all) appear before the list is cut off.
    /// </summary>
    private const int MAX_ARRAY_ITEMS = 3000;
    /// <summary>
    /// Runs only while picking with the mouse; each tick sets the cross cursor again.
    /// </summary>
    private System.Timers.Timer m_timer = new System.Timers.Timer();

    #region Microsoft Visual Studio Spy++ functionality utilities

    /// <summary>
    /// Win32 hook id for a mouse hook. It is installed on the current thread only, so only mouse
    /// messages sent to this thread's windows reach MouseHookProc.
    /// </summary>
    public const int WH_MOUSE = 7;
    public const int WM_LBUTTONUP = 0x0202;
    /// <summary>
    /// Handle of the installed hook, or 0 when none is installed. It is static, so one pick can run
    /// at a time across all dialogs, and the pick click handler refuses to start while it is
    /// nonzero.
    /// </summary>
    private static int hHook = 0;
    /// <summary>
    /// Static event raised by MouseHookProc on a left-button release. OnGlobalMouseDown subscribes
    /// to it for the length of one pick.
    /// </summary>
    public static event Action globalMousedown;

    /// <summary>
    /// Called with a null module handle and the current thread id, which hooks only this thread.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto,
     CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
    
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto,
     CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern bool UnhookWindowsHookEx(int idHook);

    /// <summary>
    /// Passes each message on to the next hook in the chain; MouseHookProc calls it on every path.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto,
     CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

    public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern IntPtr GetModuleHandle(string lpModuleName);
   
    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    static extern int GetCurrentThreadId();
    
    /// <summary>
    /// Keeps the hook delegate reachable from a static field, so the garbage collector does not
    /// free it while native code still holds a pointer to it.
    /// </summary>
    private static HookProc HookHandler;

    #endregion

    #region Control handler

    /// <summary>
    /// True only while SetectComboBoxItem changes the selection in code. The change handler returns
    /// at once during that time, and SetectComboBoxItem then calls the handler itself exactly once.
    /// </summary>
    private bool m_init;

    #endregion

    #region Control Members

    private System.Windows.Forms.ContextMenuStrip m_contextMenu;
    private System.Windows.Forms.ToolStripMenuItem m_menuShowValue;
    private System.Windows.Forms.ToolStripMenuItem m_menuEditValue;
    private System.Windows.Forms.ToolStripSeparator m_menuCopySeparator;
    private System.Windows.Forms.ToolStripMenuItem m_menuCopyName;
    private System.Windows.Forms.ToolStripMenuItem m_menuCopyValue;
    private System.Windows.Forms.ToolStripMenuItem m_menuCopyType;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.ComboBox m_comboBoxObject;
    private System.Windows.Forms.TextBox m_textBoxPath;
    private System.Windows.Forms.ToolStrip m_toolStrip;
    private System.Windows.Forms.ToolStripButton m_toolStripButtonReload;
    private System.Windows.Forms.ToolStripButton m_toolStripButtonPickObject;
    private System.Windows.Forms.ToolStripButton m_toolStripButtonTopMost;

    #endregion

    #region Properties

    /// <summary>
    /// Setting a new value clears the tree, then lets SetObject choose a drop-down entry. If the
    /// value is null no entry is chosen, so the tree stays empty.
    /// </summary>
    public Object Object
    {
      get
      {
        return m_object;
      }
      set
      {
        m_treeListView.Nodes.Clear();
        m_object = value;
        SetObject();
      }
    }

    #endregion


    /// <summary>
    /// Keeps the object but builds no tree here; ObjectBrowserDialog_Load calls SetObject later to
    /// fill the first tree.
    /// </summary>
    public ObjectBrowserDialog(Object o)
    {
      InitializeComponent();
      Icon = Icons.IconManager.GetIcon("watch_16x16_i");
      BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;

      Shown += new EventHandler(ObjectBrowserDialog_Shown);

      m_imageList.Images.Add(Icons.IconManager.GetImage("Object_16x16"));
      m_imageList.Images.Add(Icons.IconManager.GetImage("Property_16x16"));

      this.m_toolStripButtonPickObject.Image = VdnAppearance.Appearance.GetImage("crosshairs.png");


      // The tree and the menu handlers read this field, so it must be set before InitTree wires up
      // the tree's events.
      m_object = o;

      InitObjectList();
      InitTree();

      // child control handlers
      this.m_contextMenu = new System.Windows.Forms.ContextMenuStrip();
      // The context menu is built in code. m_treeListView_MouseDown shows it and decides which
      // items are visible each time.
      this.m_menuShowValue = new System.Windows.Forms.ToolStripMenuItem();
      this.m_menuShowValue.Text = "Show value...";
      this.m_menuShowValue.Click += new EventHandler(m_menuShowValue_Click);
      this.m_contextMenu.Items.Add(this.m_menuShowValue);
      this.m_menuEditValue = new System.Windows.Forms.ToolStripMenuItem();
      this.m_menuEditValue.Text = "Edit value...";
      this.m_menuEditValue.Click += new EventHandler(m_menuEditValue_Click);
      this.m_contextMenu.Items.Add(this.m_menuEditValue);
      this.m_menuCopySeparator = new System.Windows.Forms.ToolStripSeparator();
      this.m_contextMenu.Items.Add(this.m_menuCopySeparator);
      this.m_menuCopyName = new System.Windows.Forms.ToolStripMenuItem();
      this.m_menuCopyName.Text = "Copy name";
      this.m_menuCopyName.Click += new EventHandler(m_menuCopyName_Click);
      this.m_contextMenu.Items.Add(this.m_menuCopyName);
      this.m_menuCopyValue = new System.Windows.Forms.ToolStripMenuItem();
      this.m_menuCopyValue.Text = "Copy value";
      this.m_menuCopyValue.Click += new EventHandler(m_menuCopyValue_Click);
      this.m_contextMenu.Items.Add(this.m_menuCopyValue);
      this.m_menuCopyType = new System.Windows.Forms.ToolStripMenuItem();
      this.m_menuCopyType.Text = "Copy type";
      this.m_menuCopyType.Click += new EventHandler(m_menuCopyType_Click);
      this.m_contextMenu.Items.Add(this.m_menuCopyType);


      // The interval is 5 ms. Setting SynchronizingObject to the form makes Elapsed run on the UI
      // thread, which Cursor.Current needs.
      m_timer.Interval = 5;
      m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);
      m_timer.SynchronizingObject = this;
    }

    /// <summary>
    /// Adds one entry for each ObjectItems constant. The handler switches on the entry's Text, so
    /// every added text must equal a case label to load anything.
    /// </summary>
    private void InitObjectList()
    {
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.Object));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.Device));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.SCDevice));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.IResourceView));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.IConfigView));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.DeviceConfigViewDynTabControlSelectedPage));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.DeviceConfigViewDynTabControlSelectedPageDynControls));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.LogicDynTabPage));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.Settings));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.DeviceTypes));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.ConfigManagerMainWindow));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.ResourcesDevicesDeviceManager));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.ConfigXmlCollectionFactory));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.SystemConfigSystemConfigCollection));
      m_comboBoxObject.Items.Add(new ComboBoxItem(ObjectItems.IxdalinStoreManagerUIConfigControl));
    }

    /// <summary>
    /// The tree is created in code rather than in InitializeComponent. It is placed under the path
    /// box and anchored on all four sides, so it grows with the form.
    /// </summary>
    private void InitTree()
    {
      m_treeListView = new DBTreeListView(true, true);
      m_treeListView.BeginInit();
      m_treeListView.Top = m_textBoxPath.Bottom + 10;
      m_treeListView.Left = 12;
      m_treeListView.Height = this.Height - m_textBoxPath.Bottom - 55;
      m_treeListView.Width = m_textBoxPath.Width;
      m_treeListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      m_treeListView.Name = "m_treeListView";
      m_treeListView.Text = "m_treeListView";
      m_treeListView.TabIndex = 0;
      m_treeListView.MultiSelect = true;
      m_treeListView.DragDropEnabled = false;
      // Joins node texts with "." in FullPath. m_menuEditValue_Click splits the path on the same
      // character, so the two must match.
      m_treeListView.PathSeparator = ".";

      // The name column has a string comparer, which SortNodes uses after AddObjectToTree fills a
      // node.
      AdvTreeColumnHeader nameColumn = new AdvTreeColumnHeader();
      nameColumn.SortingEnabled = false;
      nameColumn.SortDirection = DevComponents.AdvTree.eSortDirection.Ascending;
      nameColumn.SortComparer = new StringAdvTreeComparer(nameColumn, 0, null);
      m_treeListView.AddColumnHead("Name", 400, false, nameColumn);
      // Column order sets the cell indexes: cell 0 is the node text, 1 is the value and 2 is the
      // type. The copy and edit handlers read GetCellInfo(1) and GetCellInfo(2).
      m_treeListView.AddColumnHead("Value", 32, false, false);
      m_treeListView.AddColumnHead("Type", 31, false, false);
      m_treeListView.ImageList = m_imageList;
      // AfterExpand does the lazy filling; selectionChanged and MouseDown update the path box and
      // the context menu.
      m_treeListView.AfterExpand += new AdvTreeNodeEventHandler(m_treeListView_AfterExpand);
      m_treeListView.selectionChanged += new DBTreeListView.SelectionChangedEvent(m_treeListView_selectionChanged);
      m_treeListView.MouseDown += new MouseEventHandler(m_treeListView_MouseDown);
      this.Controls.Add(m_treeListView);
      m_treeListView.EndInit();
    }

    /// <summary>
    /// Adds o as a new node under rootNode (a null rootNode adds it at the top level), using the
    /// type name as its text.
    /// </summary>
    private void AddObjectToTree(Object o, ObjectItemNode rootNode, bool expand = false)
    {
      AddObjectToTree(o, rootNode, true, "", expand);
    }

    /// <summary>
    /// With createNodeObject true, a new node for o is added under rootNode. With false, rootNode
    /// itself is filled, which is how an expanded placeholder parent gets its members. Strings,
    /// enums and primitives only get value and type cells. A class or interface that implements a
    /// collection interface is listed as items. Anything else lists every readable property and
    /// every field, then the children are sorted by name.
    /// </summary>
    private void AddObjectToTree(Object o, ObjectItemNode rootNode, bool createNodeObject, string nodeText = "", bool expand = false)
    {
      if (o == null)
      {
        return;
      }

      Type type = o.GetType();

      ObjectItemNode node = null;
      if (createNodeObject)
      {
        // An empty nodeText means the runtime type's short name is used, for example "Settings".
        node = new ObjectItemNode(nodeText != "" ? nodeText : type.Name);
        node.Object = o;
        node.ImageIndex = (int)IconEn.Object;

        m_treeListView.AddNode(rootNode, node, true);
      }
      else
      {
        node = rootNode;
        if (nodeText != "")
        {
          node.Text = nodeText;
        }
      }

      // Expanding here lets children added below show at once, as when AfterExpand refills a node.
      if (expand)
      {
        node.Expand();
      }
      
      // String is tested here before the collection check, so a string shows as text and not as a
      // list of characters.
      if (type.IsEnum || type.IsPrimitive || type == typeof(string))
      {
        node.AddCell(GetLengthLimitedString(o));
        node.AddCell(type.ToString());
        return;
      }
      else if (type.IsClass || type.IsInterface)
      {
        // The value cell is cut to 100 characters by GetLengthLimitedString. The type cell holds
        // the full runtime type name.
        node.AddCell(GetLengthLimitedString(o));
        node.AddCell(type.ToString());

        // GetInterfaces returns interfaces in no fixed order. The first collection interface found
        // in that order chooses how the items are listed, and the method returns without adding
        // properties or fields.
        foreach (Type i in type.GetInterfaces())
        {
          if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
          {
            // TKey and TValue are known only at run time, so the generic static overload is bound
            // with MakeGenericMethod and called by reflection. GetMethod finds only public
            // methods, so it does not see the private non-generic overload.
            typeof(ObjectBrowserDialog).GetMethod("AddIDictionaryToTree").MakeGenericMethod(i.GetGenericArguments()).Invoke(null, new object[] { o, this, node });
            return;
          }
          else if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
          {
            // A generic IEnumerable<T> is enumerated through the non-generic IEnumerable, which
            // every IEnumerable<T> also implements.
            AddIEnumerableToTree(node, o as IEnumerable);
            return;
          }
          else if (i == typeof(IDictionary))
          {
            AddIDictionaryToTree(node, o as IDictionary);
            return;
          }
          else if (i == typeof(IEnumerable))
          {
            AddIEnumerableToTree(node, o as IEnumerable);
            return;
          }
        }
      }

      // properties
      PropertyInfo[] infos = o.GetType().GetProperties();
      if (infos != null)
      {
        // Only readable properties are listed. The first one reuses the blank placeholder left by
        // AddDummyNode; the others become new nodes.
        foreach (PropertyInfo info in infos)
        {
          if (info.CanRead)
          {
            bool addToTree = true;
            // Once the placeholder is renamed it has text, so GetDummyNode returns null on every
            // later pass of this loop.
            ObjectItemNode childNode = GetDummyNode(node);
            if (childNode != null)
            {
              childNode = (ObjectItemNode)node.Nodes[0];
              childNode.Text = info.Name;
              addToTree = false;
            }
            else
            {
              childNode = new ObjectItemNode(info.Name);
            }
            childNode.ImageIndex = (int)IconEn.Property;

            Object oValue = null;
            // Indexers are named "Item" by default and need an index argument, so they are shown
            // with a null value and not read. Any other getter that throws also leaves the value
            // null.
            if (info.Name != "Item")
            { 
              try
              {
                oValue = info.GetValue(o, null);
              }
              catch
              {
              }
            }
            // The value cell uses GetObjectValueString, so collections show "Count = N". The type
            // cell shows the declared property type, not the runtime type.
            childNode.Object = oValue;
            childNode.AddCell(GetObjectValueString(oValue));
            childNode.AddCell(info.PropertyType.ToString());
            
            if (addToTree)
            {
              m_treeListView.AddNode(node, childNode, true);
            }

            // Gives the node a placeholder child if its value can be opened further, so its
            // members are read only when the node is expanded.
            AddDummyNode(oValue, info.PropertyType, childNode);
          }
        }
      }
      // fields
      FieldInfo[] fInfos = o.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
      if (fInfos != null)
      {
        foreach (FieldInfo fInfo in fInfos)
        {
          if (fInfo.FieldType != null)
          {
            // ignore delegations
            if (fInfo.FieldType.BaseType == null ||
                fInfo.FieldType.BaseType.FullName.Contains("Delegate") == false)
            {
              // Public, private, static and instance fields are all listed. Fields whose type's
              // base type name contains "Delegate", such as delegate and event backing fields, are
              // skipped.
              bool addToTree = true;
              ObjectItemNode childNode = GetDummyNode(node);
              if (childNode != null)
              {
                childNode = (ObjectItemNode)node.Nodes[0];
                childNode.Text = fInfo.Name;
                addToTree = false;
              }
              else
              {
                childNode = new ObjectItemNode(fInfo.Name);
              }

              // Fields get the object icon. m_menuEditValue_Click takes that icon to mean a field
              // and calls SetFieldValue.
              childNode.ImageIndex = (int)IconEn.Object;


              // Unlike the property getter above, this read has no try block around it.
              Object oValue = fInfo.GetValue(o);
              childNode.Object = oValue;
              childNode.AddCell(GetObjectValueString(oValue));
              childNode.AddCell(fInfo.FieldType.ToString());

              if (addToTree)
              { 
                m_treeListView.AddNode(node, childNode, true);
              }

              AddDummyNode(oValue, fInfo.FieldType, childNode);
            }
          }
        }
      }
      // sort
      if (node.HasChildNodes)
      {
        // Sorting uses the name column's string comparer, so properties and fields end up mixed
        // together in name order.
        m_treeListView.SortNodes(node.Nodes, true);
      }
    }

    /// <summary>
    /// Makes one labelled child for a collection item, or a dictionary key or value. Its value cell
    /// is the full ToString of o, or "NULL" for null, and its type cell is the runtime type. With
    /// createNodeObject false, rootNode is renamed and used in place of a new node, which lets a
    /// list reuse its placeholder as item [0].
    /// </summary>
    private void AddObjectAndDummyNodeToTree(ObjectItemNode rootNode, bool createNodeObject, string name, Object o)
    {
      ObjectItemNode childNode = null;
      if (createNodeObject)
      {
        childNode = new ObjectItemNode(name);
      }
      else
      {
        childNode = rootNode;
        childNode.Text = name;
      }
      
      // This text is not cut to 100 characters, unlike the cells made in AddObjectToTree.
      childNode.AddCell((o != null ? o.ToString() : "NULL"));
      childNode.AddCell((o != null ? o.GetType().ToString() : ""));
      childNode.ImageIndex = (int)IconEn.Object;

      if (createNodeObject)
      {
        m_treeListView.AddNode(rootNode, childNode, true);
      }

      // Only a non-null item gets a type and a placeholder child; null items have nothing to
      // expand.
      if (o != null)
      {
        AddDummyNode(o, o.GetType(), childNode);
      }
    }

    /// <summary>
    /// Adds a blank child so the tree draws an expand arrow, and keeps o to be read on expand.
    /// Null, enum, primitive, string and boxed value-type values get no child. For example, a field
    /// declared as object that holds a boxed int is left closed.
    /// </summary>
    private void AddDummyNode(Object o, Type fieldType, ObjectItemNode node)
    {
      if (o != null && !fieldType.IsEnum && !fieldType.IsPrimitive && o.GetType() != typeof(string) && !o.GetType().IsValueType)
      {
        // Any type that reaches this line is a class, interface or value type, so this test is
        // rarely false.
        if (fieldType.IsClass || fieldType.IsInterface || fieldType.IsValueType)
        {
          ObjectItemNode dummyNode = new ObjectItemNode("");
          node.TrailedObject = o;
          node.Object = o;
          m_treeListView.AddNode(node, dummyNode, true);
        }
      }
    }

    /// <summary>
    /// Lists a non-generic dictionary as "[key]" nodes, each holding Key and Value children. The
    /// first entry reuses the placeholder.
    /// </summary>
    private void AddIDictionaryToTree(ObjectItemNode node, System.Collections.IDictionary iDictionary)
    {
      ObjectItemNode itemNode = GetDummyNode(node);

      int i = 0;
      foreach (DictionaryEntry entry in iDictionary)
      {
        // The check runs before the item is added, so entries 0 through 3000 are listed and the
        // 3002nd entry adds a "..." node instead.
        if (i > MAX_ARRAY_ITEMS)
        {
          itemNode = new ObjectItemNode("...");
          m_treeListView.AddNode(node, itemNode, true);
          return;
        }

        if (itemNode != null)
        {
          itemNode.Text = "[" + entry.Key.ToString() + "]";
        }
        else
        {
          itemNode = new ObjectItemNode("[" + entry.Key.ToString() + "]");
          m_treeListView.AddNode(node, itemNode, true);
        }

        AddObjectAndDummyNodeToTree(itemNode, true, "Key", entry.Key);
        AddObjectAndDummyNodeToTree(itemNode, true, "Value", entry.Value);

        // After the first entry, each later entry gets a new node and never the placeholder.
        itemNode = null;
        i++;
      }
    }

    /// <summary>
    /// Static so it can be bound with MakeGenericMethod for each pair of key and value types. At
    /// the cap it just stops, without adding a "..." node.
    /// </summary>
    public static void AddIDictionaryToTree<TKey, TValue>(IDictionary<TKey, TValue> data, ObjectBrowserDialog parent, ObjectBrowserDialog.ObjectItemNode node)
    {
      int i = 0;
      foreach (KeyValuePair<TKey, TValue> item in data)
      {
        if (i > MAX_ARRAY_ITEMS)
        {
          return;
        }
        parent.AddDictionaryItem(item.Key, item.Value, node);
        i++;
      }
    }

    /// <summary>
    /// Each call can pick up the placeholder again, but only the first call finds it, because
    /// renaming gives it text.
    /// </summary>
    public void AddDictionaryItem(object key, object val, ObjectItemNode node)
    {
      ObjectItemNode itemNode = GetDummyNode(node);
      if (itemNode != null)
      {
        itemNode.Text = "[" + key.ToString() + "]";
      }
      else
      {
        itemNode = new ObjectItemNode("[" + key.ToString() + "]");
        m_treeListView.AddNode(node, itemNode, true);
      }

      AddObjectAndDummyNodeToTree(itemNode, true, "Key", key);
      AddObjectAndDummyNodeToTree(itemNode, true, "Value", val);
    }

    /// <summary>
    /// Lists items as "[0]", "[1]", and so on. Item [0] reuses the placeholder by renaming it.
    /// </summary>
    public void AddIEnumerableToTree(ObjectItemNode node, System.Collections.IEnumerable iEnumerable)
    {
      ObjectItemNode itemNode = GetDummyNode(node);

      int i = 0;
      foreach (object item in iEnumerable)
      {
        // The placeholder path skips the cap check, which is safe because only i == 0 can take it.
        if (itemNode != null)
        {
          AddObjectAndDummyNodeToTree(itemNode, false, "[" + i.ToString() + "]", item);
          itemNode = null;
        }
        else
        {
          // When i reaches 3001, a last "[3001]" node is added whose value is the text "...", and
          // listing stops.
          if (i > MAX_ARRAY_ITEMS)
          {
            AddObjectAndDummyNodeToTree(node, true, "[" + i.ToString() + "]", "...");
            return;
          }

          AddObjectAndDummyNodeToTree(node, true, "[" + i.ToString() + "]", item);
        }
        i++;
      }
    }

    /// <summary>
    /// A placeholder is a node's only child whose text is empty. Real children always have text,
    /// such as a member name or a bracketed index.
    /// </summary>
    private ObjectItemNode GetDummyNode(ObjectItemNode node)
    {
      if (node.HasChildNodes &&
          node.Nodes.Count == 1 &&
          node.Nodes[0].Text.Length == 0)
      {
        return node.Nodes[0] as ObjectItemNode;
      }
      return null;
    }

    /// <summary>
    /// Chooses the drop-down entry for the root object, checking m_object whatever argument is
    /// passed. A device gives Device, the main window gives ConfigManagerMainWindow, any other
    /// non-null object gives Object, and null gives "".
    /// </summary>
    private string GetObjectItem(Object o)
    {
      if (o == null)
      {
        return "";
      }
      if (m_object is IDevice)
      {
        return ObjectItems.Device;
      }
      if (m_object is ConfigManagerMainWindow)
      {
        return ObjectItems.ConfigManagerMainWindow;
      }
      return ObjectItems.Object;
    }

    /// <summary>
    /// ToString can throw for some objects, so any exception gives an empty cell instead of
    /// breaking the tree build.
    /// </summary>
    private string GetLengthLimitedString(Object o)
    {
      if (o == null)
      {
        return "";
      }
      string str = "";
      try
      {
        str = o.ToString();
      }
      catch
      {
        return "";
      }
      return GetLengthLimitedString(str);
    }

    /// <summary>
    /// Texts longer than 100 characters are cut: a 250-character string becomes its first 100
    /// characters plus " ...", 104 characters in all.
    /// </summary>
    private string GetLengthLimitedString(string text)
    {
      if (text == null)
      {
        return "";
      }
      if (text.Length <= 100)
      {
        return text;
      }
      return text.Substring(0, 100) + " ...";
    }

    /// <summary>
    /// Null shows as "null" here, while GetLengthLimitedString shows it as an empty cell.
    /// </summary>
    private string GetObjectValueString(Object o)
    {
      if (o == null)
      {
        return "null";
      }

      Type type = o.GetType();
      if (type.IsClass || type.IsInterface)
      {
        // Only the non-generic ICollection gives a count. A type that implements just
        // ICollection<T>, such as HashSet<T>, falls through to its ToString.
        foreach (Type i in type.GetInterfaces())
        {
          if (i == typeof(System.Collections.ICollection))
          {
            return String.Format("Count = {0}", ((System.Collections.ICollection)o).Count);
          }
        }
      }

      return GetLengthLimitedString(o);
    }

    /// <summary>
    /// Chooses the entry whose text matches and rebuilds the tree exactly once. An unknown text
    /// changes nothing.
    /// </summary>
    private void SetectComboBoxItem(string item)
    {
      foreach (ComboBoxItem comboBoxItem in m_comboBoxObject.Items)
      {
        if (comboBoxItem.Text == item)
        {
          // Blocks the SelectedIndexChanged event fired by this assignment; otherwise the tree
          // would be rebuilt twice, or not at all when the entry is already selected.
          m_init = true;
          m_comboBoxObject.SelectedItem = comboBoxItem;
          m_init = false;
          // Called directly, so the tree reloads even when the same entry was already selected.
          m_comboBoxObject_SelectedIndexChanged(null, null);
          return;
        }
      }
    }

    /// <summary>
    /// Shows the selected node's path, made of node texts joined by ".", for example
    /// "Settings.Timeout".
    /// </summary>
    private void UpdatePath()
    {
      if (m_treeListView.SelectedNode != null)
      {
        m_textBoxPath.Text = m_treeListView.SelectedNode.FullPath;
      }
      else
      {
        m_textBoxPath.Text = "";
      }
    }

    /// <summary>
    /// The seven numeric types that can be edited; ConvertToType handles the same seven. Byte, long
    /// and the other numeric types are not included, so they get no edit item.
    /// </summary>
    private bool IsTypeNumber(Type type)
    {
      if (type == typeof(Int16))
      {
        return true;
      }
      if (type == typeof(UInt16))
      {
        return true;
      }
      if (type == typeof(Int32))
      {
        return true;
      }
      if (type == typeof(UInt32))
      {
        return true;
      }
      if (type == typeof(double))
      {
        return true;
      }
      if (type == typeof(decimal))
      {
        return true;
      }
      if (type == typeof(float))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Parses val into a boxed value of exactly oType, so the reflection setter gets the right
    /// type. For example, "70000" for Int16 fails TryParse and returns false, and nothing is
    /// written.
    /// </summary>
    private bool ConvertToType(Type oType, string val, out object oVal)
    {
      // Placeholder only; every path that returns true sets oVal again.
      oVal = 0;

      Int16 int16Val = 0;
      if (oType == typeof(Int16))
      {
        if (Int16.TryParse(val, out int16Val) == false)
        {
          return false;
        }
        oVal = int16Val;
        return true;
      }

      UInt16 uInt16Val = 0;
      if (oType == typeof(UInt16))
      {
        if (UInt16.TryParse(val, out uInt16Val) == false)
        {
          return false;
        }
        oVal = uInt16Val;
        return true;
      }

      Int32 int32Val = 0;
      if (oType == typeof(Int32))
      {
        if (Int32.TryParse(val, out int32Val) == false)
        {
          return false;
        }
        oVal = int32Val;
        return true;
      }

      UInt32 uInt32Val = 0;
      if (oType == typeof(UInt32))
      {
        if (UInt32.TryParse(val, out uInt32Val) == false)
        {
          return false;
        }
        oVal = uInt32Val;
        return true;
      }

      // The double, decimal and float parsers use the current culture, so the decimal separator
      // follows the system settings.
      double doubleVal = 0;
      if (oType == typeof(double))
      {
        if (double.TryParse(val, out doubleVal) == false)
        {
          return false;
        }
        oVal = doubleVal;
        return true;
      }

      decimal decimalVal = 0;
      if (oType == typeof(decimal))
      {
        if (decimal.TryParse(val, out decimalVal) == false)
        {
          return false;
        }
        oVal = decimalVal;
        return true;
      }

      float floatVal = 0;
      if (oType == typeof(float))
      {
        if (float.TryParse(val, out floatVal) == false)
        {
          return false;
        }
        oVal = floatVal;
        return true;
      }
      return false;
    }

    #region Dialog functions
    /// <summary>
    /// Choosing the entry runs the change handler, which builds the tree from m_object.
    /// </summary>
    private void SetObject()
    {
      string item = GetObjectItem(m_object);
      if (item.Length > 0)
      {
        SetectComboBoxItem(item);
      }
    }
    #endregion

    #region Dialog event handler
    /// <summary>
    /// Builds the first tree from the object given to the constructor.
    /// </summary>
    private void ObjectBrowserDialog_Load(object sender, EventArgs e)
    {
      SetObject();
    }

    private void ObjectBrowserDialog_Shown(object sender, EventArgs e)
    {
      m_treeListView.Focus();
    }

    /// <summary>
    /// Removes the hook if the dialog closes during a pick, and drops its handler from the static
    /// event, which would otherwise keep a reference to this form.
    /// </summary>
    private void ObjectBrowserDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (hHook != 0)
      {
        UnhookWindowsHookEx(hHook);
        hHook = 0;
      }
      globalMousedown -= OnGlobalMouseDown;
    }

    private void m_toolStripButtonReload_Click(object sender, EventArgs e)
    {
      // reload tree
      m_comboBoxObject_SelectedIndexChanged(null, null);
    }

    /// <summary>
    /// Starts a pick: empties the tree, shows the cross cursor, and hooks the mouse until the next
    /// left-button release.
    /// </summary>
    private void m_toolStripButtonPickObject_Click(object sender, EventArgs e)
    {
      // Refuses to start while another pick is running, since hHook is shared through a static
      // field.
      if (hHook != 0 || m_timer.Enabled)
      {
        return;
      }

      // m_object is set to null before the Object entry is chosen, so that rebuild adds nothing.
      m_object = null;
      SetectComboBoxItem(ObjectItems.Object);
      m_treeListView.Nodes.Clear();

      m_toolStripButtonPickObject.Enabled = false;
      m_timer.Start();

      // The hook is installed on the current thread, so it sees only clicks on this program's
      // windows.
      HookHandler = new HookProc(MouseHookProc);
      // The returned handle goes to hHook, which OnGlobalMouseDown and the closing handler use to
      // unhook.
      hHook = SetWindowsHookEx(WH_MOUSE, HookHandler, (IntPtr)0, GetCurrentThreadId());
      globalMousedown -= OnGlobalMouseDown;
      globalMousedown += OnGlobalMouseDown;
    }

    /// <summary>
    /// Ends a pick: stops the timer, unhooks, and loads the control under the cursor in another
    /// open form as the root, under the Object entry the pick chose.
    /// </summary>
    private void OnGlobalMouseDown()
    {
      m_toolStripButtonPickObject.Enabled = false;

      m_timer.Stop();

      globalMousedown -= OnGlobalMouseDown;
      if (hHook != 0)
      {
        UnhookWindowsHookEx(hHook);
        hHook = 0;
      }

      // Every other open form is checked. Each one that reports a control replaces m_object and
      // rebuilds the tree, so the last such form in OpenForms wins.
      foreach (Form frm in Application.OpenForms)
      {
        if (frm != this)
        {
          Control control = ControlTools.CtrlAtCursor(frm);
          if (control != null)
          {
            m_object = control;
            m_comboBoxObject_SelectedIndexChanged(null, null);
          }
        }
      }

      // The button stays disabled while the tree is rebuilt, so a new pick cannot start during
      // that time.
      m_toolStripButtonPickObject.Enabled = true;
    }

    /// <summary>
    /// Hook callback run by Windows for each mouse message on this thread. Here wParam holds the
    /// message id.
    /// </summary>
    public static int MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
    {
      // A negative code means the message must be passed on without any handling.
      if (nCode < 0)
      {
        return CallNextHookEx(hHook, nCode, wParam, lParam);
      }
      else
      {
        // Only the left-button release ends a pick. Other mouse messages pass through untouched.
        if (WM_LBUTTONUP == (int)wParam)
        {
          if (globalMousedown != null)
          {
            globalMousedown();
          }
        }
        return CallNextHookEx(hHook, nCode, wParam, lParam);
      }
    }

    /// <summary>
    /// The button's CheckOnClick flips Checked before this handler runs.
    /// </summary>
    private void m_toolStripButtonTopMost_Click(object sender, EventArgs e)
    {
      this.TopMost = m_toolStripButtonTopMost.Checked;
    }

    /// <summary>
    /// Rebuilds the tree for the chosen entry. Entries with no case, and cases whose lookup returns
    /// null, leave the tree empty. The reload button and SetectComboBoxItem call it directly with
    /// null arguments.
    /// </summary>
    private void m_comboBoxObject_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Set only by SetectComboBoxItem, which then calls this handler itself.
      if (m_init)
      {
        return;
      }
      if (m_comboBoxObject.SelectedItem == null)
      {
        return;
      }

      var selectedItem = m_comboBoxObject.SelectedItem as ComboBoxItem;

      if (selectedItem == null)
      {
        return;
      }
      m_treeListView.Nodes.Clear();

      // Finds out whether m_object itself is a device, so the Device case can show it instead of
      // looking up the selected device.
      string item = GetObjectItem(m_object);

      Object o = m_object;
      IResourceView view = null;

      this.Cursor = Cursors.WaitCursor;

      // Each case looks its object up freshly, so Reload picks up the current selection in the
      // main view.
      switch (selectedItem.Text)
      {
        case ObjectItems.Object:
          AddObjectToTree(o, null);
          break;
        case ObjectItems.Device:
          // If m_object is not a device, the device selected in the main view is shown.
          if (item != selectedItem.Text)
          {
            o = GlobalState.Instance.MainViewResource.GetSelectedDevice(GlobalState.Instance.MainViewResource.GetSelectedResource());
          }
          if (o == null)
          {
            break;
          }
          AddObjectToTree(o, null);
          break;
        // Shows the system-config device whose URL id matches the selected device. Each missing
        // link in that chain leaves the tree empty.
        case ObjectItems.SCDevice:
          {
            var device = GlobalState.Instance.MainViewResource.GetSelectedDevice(GlobalState.Instance.MainViewResource.GetSelectedResource());
            if (device == null)
            {
              break;
            }
            view = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
            if (view == null || view.CurrentISystemConfig == null)
            {
              break;
            }
            SCDevice scDevice = view.CurrentISystemConfig.GetDeviceByUrlID(device.URL.ID);
            if (scDevice == null)
            {
              break;
            }
            AddObjectToTree(scDevice, null);
            break;
          }
        case ObjectItems.IResourceView:
          AddObjectToTree(GlobalState.Instance.MainViewResource.GetSelectedIResourceView(), null);
          break;
        case ObjectItems.IConfigView:
          view = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
          if (view == null)
          {
            break;
          }
          AddObjectToTree(view.IConfigView, null);
          break;
        case ObjectItems.DeviceConfigViewDynTabControlSelectedPage:
          view = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
          if (view == null)
          {
            break;
          }
          DeviceConfigView dcview = view.IConfigView as DeviceConfigView;
          if (dcview == null)
          {
            break;
          }
          AddObjectToTree(dcview.DynTabControl.SelectedPage, null);
          break;
        case ObjectItems.DeviceConfigViewDynTabControlSelectedPageDynControls:
          view = GlobalState.Instance.MainViewResource.GetSelectedIResourceView();
          if (view == null)
          {
            break;
          }
          DeviceConfigView dcview2 = view.IConfigView as DeviceConfigView;
          if (dcview2 == null || dcview2.DynTabControl.SelectedPage == null)
          {
            break;
          }
          AddObjectToTree(dcview2.DynTabControl.SelectedPage.DynControls, null);
          break;
        case ObjectItems.LogicDynTabPage:
          AddObjectToTree(GlobalState.Instance.MainViewResource.GetSelectedResourceTabPage(), null);
          break;
        case ObjectItems.Settings:
          // These entries build a new instance each time, so they show a newly constructed object
          // and not one held elsewhere.
          AddObjectToTree(new Settings.Settings(), null);
          break;
        case ObjectItems.DeviceTypes:
          AddObjectToTree(new DeviceTypes(), null);
          break;
        case ObjectItems.ConfigManagerMainWindow:
          AddObjectToTree(GlobalState.Instance.MainWindow, null);
          break;
        case ObjectItems.ResourcesDevicesDeviceManager:
          AddObjectToTree(new Resources.Devices.DeviceManager(), null);
          break;
        case ObjectItems.SystemConfigSystemConfigCollection:
          AddObjectToTree(new SystemConfigCollection(), null);
          break;
        case ObjectItems.ConfigXmlCollectionFactory:
          AddObjectToTree(ConfigXmlCollectionFactory.ConfigXmlCollection, null);
          break;
        default:
          break;
      }
      m_treeListView.Focus();
      // The tree was just rebuilt, so the path box has to be refreshed to match the new selection.
      UpdatePath();
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Fills a node when it is first expanded, from the value AddDummyNode stored, reusing the
    /// placeholder as its first child.
    /// </summary>
    private void m_treeListView_AfterExpand(object sender, DevComponents.AdvTree.AdvTreeNodeEventArgs e)
    {
      if (e.Node == null)
      {
        return;
      }
      ObjectItemNode node = e.Node as ObjectItemNode;
      if (node == null)
      {
        return;
      }

      // A null TrailedObject means the node was already filled or cannot be opened, so expanding
      // again does nothing.
      if (node.TrailedObject == null)
      {
        return;
      }

      this.Cursor = Cursors.WaitCursor;
      m_treeListView.ManagedBeginUpdate();
      // createNodeObject false fills this node in place. Passing true for expand keeps it open
      // while children are added.
      AddObjectToTree(node.TrailedObject, node, false, "", true);
      // Cleared so that collapsing and expanding again does not add the members a second time.
      node.TrailedObject = null;
      m_treeListView.ManagedEndUpdate();

      UpdatePath();
      this.Cursor = Cursors.Default;
    }

    private void m_treeListView_selectionChanged(IoTarget targets, string databaseID)
    {
      UpdatePath();
    }

    /// <summary>
    /// Right-click only. It decides which menu items are visible from the node under the cursor,
    /// then shows the menu there.
    /// </summary>
    private void m_treeListView_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Right)
      {
        return;
      }

      if (m_contextMenu == null)
      {
        return;
      }
      bool showValueMenuItem = false;
      bool editValueMenuItem = false;
      // Visibility depends on the node under the pointer, but the click handlers act on
      // SelectedNode.
      ObjectItemNode node = m_treeListView.GetNodeAt(e.X, e.Y) as ObjectItemNode;
      if (node != null && node.Object != null)
      {
        if (node.Object.GetType() == typeof(string) ||
            node.Object.GetType() == typeof(byte[]))
        {
          showValueMenuItem = true;
        }
        if (node.Object.GetType() == typeof(string) ||
            node.Object.GetType() == typeof(bool) ||
            IsTypeNumber(node.Object.GetType()) == true)
        {
          editValueMenuItem = true;
        }
      }
      m_menuShowValue.Visible = showValueMenuItem;
      m_menuEditValue.Visible = editValueMenuItem;
      // The separator is visible only when Show value is, so it never stands alone at the top of
      // the menu.
      m_menuCopySeparator.Visible = showValueMenuItem;
      m_contextMenu.Show(m_treeListView, new Point(e.X, e.Y));
    }

    /// <summary>
    /// Strings open in a text viewer and byte arrays in a hex viewer. Each viewer is shown modally
    /// and disposed when it closes.
    /// </summary>
    private void m_menuShowValue_Click(object sender, EventArgs e)
    {
      ObjectItemNode node = m_treeListView.SelectedNode as ObjectItemNode;
      if (node == null ||
          node.Object == null)
      {
        return;
      }
      
      if (node.Object.GetType() == typeof(string))
      {
        TextViewer tv = new TextViewer((string)node.Object, 4u, false, false);
        tv.Text = node.Text;

        tv.FormatXMLVisible = true;
        
        tv.ShowDialog();
        tv.Dispose();
      }
      else if (node.Object.GetType() == typeof(byte[]))
      {
        HexViewer hv = new HexViewer();
        hv.Text = node.Text;

        hv.Data = (byte[])node.Object;

        hv.ShowDialog();
        hv.Dispose();
      }
    }

    private void m_menuEditValue_Click(object sender, EventArgs e)
    {
      ObjectItemNode node = m_treeListView.SelectedNode as ObjectItemNode;
      if (node == null ||
          node.Object == null)
      {
        return;
      }

      // Splits on the tree's PathSeparator. The last index passed below points at the edited
      // member's own name, for example index 1 for "Settings.Timeout".
      string[] fullPath = m_treeListView.SelectedNode.FullPath.Split(new char[]{'.'});

      object newValue = null;
      if (node.Object.GetType() == typeof(string))
      {
        TextViewer tv = new TextViewer((string)node.Object, 3u, false, false);
        tv.Text = node.Text;
        tv.FormatXMLVisible = true;

        DialogResult r = tv.ShowDialog();
        if (r == DialogResult.OK)
        {
          newValue = tv.Value;
        }
        tv.Dispose();
      }
      else if (node.Object.GetType() == typeof(bool))
      {
        CheckBoxDialog cbd = new CheckBoxDialog((bool)node.Object, node.Text, node.Text);
        if (cbd.ShowDialog() == DialogResult.OK)
        {
          newValue = cbd.Checked;
        }
        cbd.Dispose();
      }
      else if (IsTypeNumber(node.Object.GetType()) == true)
      {
        StringInputDialog sid = new StringInputDialog(node.Object.ToString(), node.Text, node.Text, null);
        if (sid.ShowDialog() == DialogResult.OK)
        {
          object oVal = null;
          if (ConvertToType(node.Object.GetType(), sid.Value, out oVal) == true)
          {
            newValue = oVal;
          }
        }
        sid.Dispose();
      }
      // newValue stays null if the dialog was cancelled or parsing failed, and then nothing is
      // written.
      if (newValue != null)
      {
        bool ret = false;
        // The icon shows how the node was added: properties got IconEn.Property and fields got
        // IconEn.Object. The parent node's Object is the instance that gets written to.
        if (node.ImageIndex == (int)IconEn.Property)
        {
          ret = ReflectionUtils.SetPropertyValue(((ObjectItemNode)node.Parent).Object, newValue, fullPath, fullPath.Length - 1);
        }
        else if (node.ImageIndex == (int)IconEn.Object)
        {
          ret = ReflectionUtils.SetFieldValue(((ObjectItemNode)node.Parent).Object, newValue, fullPath, fullPath.Length - 1);
        }
        // The node's value and value cell are updated only when the write succeeded, so the tree
        // never shows a value that was not stored.
        if (ret == true)
        {
          node.Object = newValue;
          node.GetCellInfo(1).Text = GetLengthLimitedString(newValue);
        }
      }
    }

    /// <summary>
    /// Copies cell 0, the node text shown in the Name column.
    /// </summary>
    private void m_menuCopyName_Click(object sender, EventArgs e)
    {
      ObjectItemNode node = m_treeListView.SelectedNode as ObjectItemNode;
      if (node == null)
      {
        return;
      }
      Clipboard.SetText(node.GetCellInfo(0).Text);
    }

    /// <summary>
    /// Copies the full ToString of the value, not the value cell that is cut to 100 characters.
    /// Nothing is copied if the text is empty.
    /// </summary>
    private void m_menuCopyValue_Click(object sender, EventArgs e)
    {
      ObjectItemNode node = m_treeListView.SelectedNode as ObjectItemNode;
      if (node == null ||
        node.Object == null)
      { 
        return;
      }

      string valueText = node.Object.ToString();
      if (String.IsNullOrEmpty(valueText))
      {
        return;
      }
      Clipboard.SetText(valueText);
    }

    /// <summary>
    /// Copies cell 2: the declared type for properties and fields, or the runtime type for
    /// collection items.
    /// </summary>
    private void m_menuCopyType_Click(object sender, EventArgs e)
    {
      ObjectItemNode node = m_treeListView.SelectedNode as ObjectItemNode;
      if (node == null)
      {
        return;
      }
      string typeText = node.GetCellInfo(2).Text;
      if (String.IsNullOrEmpty(typeText))
      {
        return;
      }
      Clipboard.SetText(typeText);
    }

    /// <summary>
    /// Runs on the UI thread through SynchronizingObject and sets the cross cursor again every 5 ms
    /// during a pick.
    /// </summary>
    private void m_timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      Cursor.Current = Cursors.Cross;
    }
    #endregion

    #region Windows Form Designer generated code

    /// <summary>
    /// Disposes the designer components and then the form; the tree control is a child control and
    /// is disposed with the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The tree is not created here; the constructor adds it afterwards in InitTree. The drop-down
    /// is a DropDownList, so only the listed entries can be chosen, and the path box is read-only.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectBrowserDialog));
      this.m_comboBoxObject = new System.Windows.Forms.ComboBox();
      this.m_textBoxPath = new System.Windows.Forms.TextBox();
      this.m_toolStrip = new System.Windows.Forms.ToolStrip();
      this.m_toolStripButtonReload = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripButtonPickObject = new System.Windows.Forms.ToolStripButton();
      this.m_toolStripButtonTopMost = new System.Windows.Forms.ToolStripButton();
      this.m_toolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_comboBoxObject
      // 
      this.m_comboBoxObject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.m_comboBoxObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_comboBoxObject.FormattingEnabled = true;
      this.m_comboBoxObject.Location = new System.Drawing.Point(12, 40);
      this.m_comboBoxObject.Name = "m_comboBoxObject";
      this.m_comboBoxObject.Size = new System.Drawing.Size(1181, 21);
      this.m_comboBoxObject.TabIndex = 0;
      this.m_comboBoxObject.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxObject_SelectedIndexChanged);
      // 
      // m_textBoxPath
      // 
      this.m_textBoxPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.m_textBoxPath.Location = new System.Drawing.Point(12, 67);
      this.m_textBoxPath.Name = "m_textBoxPath";
      this.m_textBoxPath.ReadOnly = true;
      this.m_textBoxPath.Size = new System.Drawing.Size(1181, 20);
      this.m_textBoxPath.TabIndex = 2;
      // 
      // m_toolStrip
      // 
      this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.m_toolStripButtonReload,
        this.m_toolStripButtonPickObject,
        this.m_toolStripButtonTopMost});
      this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
      this.m_toolStrip.Name = "m_toolStrip";
      this.m_toolStrip.Size = new System.Drawing.Size(1205, 25);
      this.m_toolStrip.TabIndex = 3;
      // 
      // m_toolStripButtonReload
      // 
      this.m_toolStripButtonReload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonReload.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonReload.Image")));
      this.m_toolStripButtonReload.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonReload.Name = "m_toolStripButtonReload";
      this.m_toolStripButtonReload.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonReload.Text = "Reload";
      this.m_toolStripButtonReload.Click += new System.EventHandler(this.m_toolStripButtonReload_Click);
      // 
      // m_toolStripButtonPickObject
      // 
      this.m_toolStripButtonPickObject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonPickObject.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonPickObject.Image")));
      this.m_toolStripButtonPickObject.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonPickObject.Name = "m_toolStripButtonPickObject";
      this.m_toolStripButtonPickObject.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonPickObject.Text = "Pick object";
      this.m_toolStripButtonPickObject.Click += new System.EventHandler(this.m_toolStripButtonPickObject_Click);
      // 
      // m_toolStripButtonTopMost
      // 
      this.m_toolStripButtonTopMost.CheckOnClick = true;
      this.m_toolStripButtonTopMost.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.m_toolStripButtonTopMost.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonTopMost.Image")));
      this.m_toolStripButtonTopMost.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.m_toolStripButtonTopMost.Name = "m_toolStripButtonTopMost";
      this.m_toolStripButtonTopMost.Size = new System.Drawing.Size(23, 22);
      this.m_toolStripButtonTopMost.Text = "Top most";
      this.m_toolStripButtonTopMost.Click += new System.EventHandler(this.m_toolStripButtonTopMost_Click);
      // 
      // ObjectBrowserDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1205, 565);
      this.Controls.Add(this.m_toolStrip);
      this.Controls.Add(this.m_textBoxPath);
      this.Controls.Add(this.m_comboBoxObject);
      this.MinimizeBox = false;
      this.Name = "ObjectBrowserDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Object Browser";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ObjectBrowserDialog_FormClosing);
      this.Load += new System.EventHandler(this.ObjectBrowserDialog_Load);
      this.m_toolStrip.ResumeLayout(false);
      this.m_toolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
