/*
 * Keeps a keyed, ordered set of child config elements of one XML node type, tracking which IDs
 * were added, removed or updated since the last sync. Create parses matching child nodes into a
 * ConcurrentDictionary keyed by ID, using parallel tasks for 100 or more nodes, and gives each
 * element an OrderID. Elements lazily sorts the stored values by OrderID and caches the result
 * until a change resets it. Update diffs this collection against one built from newer XML, fills
 * the pending add, remove and update ID lists and marks the collection out of sync. Sync writes
 * those pending changes to the system config and resets the lists. CurrentXML rebuilds the node
 * from DbXML with its item children replaced by the current items in sorted order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Britetec.SystemData;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  /// <summary>
  /// T needs a parameterless constructor because items, and throwaway instances used only to read
  /// NodeType, are made with new T().
  /// </summary>
  public class SCCollection<T> : SCElementBase, ISCCollection where T : class, ISCXmlElement, new()
  {
    /// <summary>
    /// Orders elements by ascending OrderID; Elements uses it to build its sorted sequence.
    /// </summary>
    internal class ElementsComparer : IComparer<T>
    {
      #region Singleton
      static ElementsComparer m_instance;
      /// <summary>
      /// Lazily creates one shared comparer instance on first access.
      /// </summary>
      public static ElementsComparer Instance
      {
        get 
        {
          if(m_instance == null)
            m_instance = new ElementsComparer();
          return m_instance; 
        }
      }
      protected ElementsComparer() 
      { 
        
      }
      #endregion Singleton
      /// <summary>
      /// Returns 0 for equal OrderIDs, otherwise their difference; for example, OrderIDs 3 and 7
      /// give -4, so 3 sorts first.
      /// </summary>
      public int Compare(T x, T y)
      {
        if (x.OrderID == y.OrderID)
          return 0;

        return x.OrderID - y.OrderID;
      }
    }
    /// <summary>
    /// Static per closed generic type, so it is shared by every collection with the same T. It
    /// holds T's element node names and is returned by SkippOnUpdate.
    /// </summary>
    private static List<string> skipOnUpdate = new List<string>();

    /// <summary>
    /// Next OrderID to hand out. It advances when items are loaded or added, and Clear resets it to
    /// 0.
    /// </summary>
    private int sortCount = 0;
    /// <summary>
    /// Cached sorted view returned by Elements. It is set to null when membership or order changes,
    /// so the next read rebuilds it.
    /// </summary>
    private IEnumerable<T> m_sortedArray;

    /// <summary>
    /// Items keyed by their ID. The dictionary is concurrent so the parallel loading tasks in
    /// GetElements can insert into it together.
    /// </summary>
    protected ConcurrentDictionary<string, T> m_elementsDict = new ConcurrentDictionary<string, T>();
    /// <summary>
    /// all original elements, some of them can be removed, some can be added.
    /// </summary>
    public IEnumerable<T> Elements
    {
      // Copies the keys first and looks each one up, skipping entries that were removed in the
      // meantime or hold null, then sorts by OrderID. OrderBy is deferred, so the cached value
      // re-sorts the captured list on every enumeration but ignores dictionary changes until the
      // cache is reset.
      get
      {

        if(m_sortedArray == null)
        {
          List<T> ascOrder = new List<T>();
          List<string> arrKeys = new List<string>(m_elementsDict.Keys);
          foreach (string key in arrKeys)
          {
            T value = null;
            if (m_elementsDict.TryGetValue(key, out value))
            {
              if (value != null)
                ascOrder.Add(value);
            }
          }
          m_sortedArray = ascOrder.OrderBy(x => x, SCCollection<T>.ElementsComparer.Instance);
        }
        return m_sortedArray;
      }
    }

    public int Count
    {
      get { return m_elementsDict.Count(); }
    }

    /// <summary>
    /// Counts items whose CurrentXML has an incomplete attribute, whatever its value. Null items
    /// and items with no XML are not counted.
    /// </summary>
    public int IncompleteCount
    {
      get
      {
        int incomplete = 0;
        List<string> arrKeys = new List<string>(m_elementsDict.Keys);
        foreach (string key in arrKeys)
        {
          T value = null;
          if (m_elementsDict.TryGetValue(key, out value))
          {
            if (value != null && value.CurrentXML != null && value.CurrentXML.HasAttribute("incomplete"))
              incomplete++;
          }
        }
        return incomplete;
      }
    }

    /// <summary>
    /// Pending IDs since the last Sync. Mutating methods build a new list and swap it in rather
    /// than adding to the existing one.
    /// </summary>
    private List<string> m_toRemove = new List<string>();
    private List<string> m_toAdd = new List<string>();
    private List<string> m_toUpdate = new List<string>();

    /// <summary>
    /// Creates a throwaway T only to read its NodeType. It registers that element node name in the
    /// shared skip list once per name.
    /// </summary>
    public SCCollection()
    {
      T element = new T();
      string nodeName = SCUtils.NodeNamesByTypes[element.NodeType];
      //skip collection updates for attributes related to collection elements
      if (!skipOnUpdate.Contains(nodeName))
      {
        skipOnUpdate.Add(SCUtils.NodeNamesByTypes[element.NodeType]);
      }
      element = null;
    }

    /// <summary>
    /// create from source
    /// </summary>
    /// <param name="systemConfig"></param>
    /// <param name="scCollection"></param>
    /// <param name="outOfSync"></param>
    public SCCollection(ISystemConfig systemConfig, SCCollection<T> scCollection, bool outOfSync)
    {
      // Copy constructor. It creates an empty node named after the source's node type, then
      // re-creates every source item from its CurrentXML, so the copy holds new T instances.
      XmlElement element = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[scCollection.NodeType]);
      this.Create(element, systemConfig, outOfSync);
      List<int> orderIds = new List<int>();
      List<string> arrKeys = new List<string>(scCollection.m_elementsDict.Keys);
      foreach (string key in arrKeys)
      {
        T newItem;
        T oldItem = null;
        if (scCollection.m_elementsDict.TryGetValue(key, out oldItem))
        {
          if (oldItem != null)
          {
            newItem = new T();
            newItem.Create(oldItem.CurrentXML, systemConfig, outOfSync);

            // Keeps the source OrderID. Items with -1, the value ItemRemoved sets, take the next
            // sortCount value instead.
            if (oldItem.OrderID != -1)
              newItem.OrderID = oldItem.OrderID;
            else
              newItem.OrderID = this.sortCount++;

            // Duplicate OrderIDs abort the copy; for example, source OrderIDs 0, 1, 1 throw on the
            // third item.
            if (orderIds.Contains(newItem.OrderID))
              throw new Exception("Invalid order of items");
            orderIds.Add(newItem.OrderID);

            // The update delegate replaces any existing entry for the key.
            m_elementsDict.AddOrUpdate(key, newItem, (string oldKey, T oldValue) => newItem);
          }
        }
      }
      orderIds.Clear();
    }

    /// <summary>
    /// Initializes base state from the element, then replaces the dictionary with freshly parsed
    /// children. It subscribes SendSynchronized to each item's synchronized event so item
    /// notifications reach this collection.
    /// </summary>
    public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
    {
      CreateInternal(element, systemConfig, outOfSync);
      m_elementsDict = GetElements(systemConfig, (XmlNode)element, outOfSync);
      List<string> arrKeys = new List<string>(m_elementsDict.Keys);
      foreach (string key in arrKeys)
      {
        T value = null;
        if (m_elementsDict.TryGetValue(key, out value))
        {
          if (value != null)
            value.synchronized += new Synchronized(SendSynchronized);
        }
      }
    }

    /// <summary>
    /// Clear unsubscribes and disposes every item.
    /// </summary>
    public override void Dispose()
    {
      this.Clear();
    }

    /// <summary>
    /// Hands the base update the shared list of element node names to skip.
    /// </summary>
    protected override List<string> SkippOnUpdate 
    { 
      get { return SCCollection<T>.skipOnUpdate; }
    }

    /// <summary>
    /// Diffs against another collection built from newer XML. It starts from the pending lists
    /// already recorded, but when m_outOfSync is set those copies are emptied first. An item
    /// missing from the other side is queued for removal only when XMLExtensions.IsCompleat accepts
    /// the incoming XML. Items present on both sides are queued for update when their OuterXml
    /// differs, and items only on the other side are queued for addition.
    /// </summary>
    public override bool Update(ISCXmlElement element, bool fromDB)
    {
      // The base update's result on the node's own XML also feeds the final out-of-sync decision.
      bool skippedXmlChanged = base.Update(element.DbXML, fromDB);
      SCCollection<T> collection = element as SCCollection<T>;
      if (collection == null)
        throw new InvalidCastException();

      #region set arrays

      // Works on copies, so the stored pending lists are only replaced at the end.
      List<string> toRemove = new List<string>(this.m_toRemove);
      List<string> toUpdate = new List<string>(this.m_toUpdate);
      List<string> toAdd = new List<string>(this.m_toAdd);
      //pokud je informace o kolekci pod jinou strukturou, tak je berem celou a nic pozmeleme nemuzem
      if (m_outOfSync)
      {
        toRemove.Clear();
        toUpdate.Clear();
        toAdd.Clear();
      }

      #endregion set arrays
      if (collection == null)
        return false;

      #region get elements changes

      foreach (T element1 in Elements)
      {

        if (!collection.m_elementsDict.ContainsKey(element1.ID))
        {
          if (XMLExtensions.IsCompleat(element.DbXML))
            toRemove.Add(element1.ID);
        }
        else
        {
          T value = null;
          if (collection.m_elementsDict.TryGetValue(element1.ID, out value))
          {
            if (value != null)
            {
              if (element1.CurrentXML.OuterXml != value.CurrentXML.OuterXml)
                toUpdate.Add(element1.ID);

            }
          }
        }
      }

      foreach (T element1 in collection.Elements)
      {
        if (!m_elementsDict.ContainsKey(element1.ID))
        {
          toAdd.Add(element1.ID);
        }
      }

      #endregion

      // Remove and Add also append to m_toRemove and m_toAdd, but the local lists overwrite those
      // fields below.
      foreach (string key in toRemove)
        this.Remove(key);

      foreach (string key in toAdd)
      {
        T value = null;
        if (collection.m_elementsDict.TryGetValue(key, out value))
        {
          // Add stores a new T built from the other item's XML, not the other item itself.
          this.Add(value);
        }
      }

      foreach (string key in toUpdate)
      {
        T e1;
        T e2;
        if (m_elementsDict.TryGetValue(key, out e1) && collection.m_elementsDict.TryGetValue(key, out e2))
        {
          // Each differing item merges the other side's state through its own Update.
          e1.Update(e2, fromDB);
          if (!toUpdate.Contains(key))
            toUpdate.Add(key);
          this.m_outOfSync = true;
        }
      }

      // Any pending change, or a change reported by the base update, leaves the collection out of
      // sync. The return value tells the caller whether Sync has work to do.
      if (toRemove.Count > 0 || toAdd.Count > 0 || toUpdate.Count > 0 || skippedXmlChanged)
        m_outOfSync = true;

      this.m_toRemove = toRemove;
      this.m_toUpdate = toUpdate;
      this.m_toAdd = toAdd;
      return m_outOfSync;
    }
    /// <summary>
    /// Parses the XML into a temporary collection and diffs against it. fromDB also becomes the
    /// outOfSync flag of the temporary items.
    /// </summary>
    public override bool Update(XmlElement toUpdate, bool fromDB)
    {
      SCCollection<T> newCollection = new SCCollection<T>();
      newCollection.Create(toUpdate, this.m_systemConfig, fromDB);
      return this.Update(newCollection, fromDB);
    }

    /// <summary>
    /// Writes pending changes to the system config, then clears the pending lists and raises
    /// SendSynchronized. It returns false without writing when nothing is out of sync, and throws
    /// when no system config is attached.
    /// </summary>
    public sealed override bool Sync()
    {
      if (m_outOfSync == false)
        return false;

      if (this.m_systemConfig == null)
        throw new Exception("Can not synchronize -> system config is null");

      // XPath of this collection node in the system config; it is the prefix for every write
      // below.
      String xPath = SCUtils.XPath(this.m_nodeType, this.CurrentXML, this.DbXML.ParentNode as XmlElement);
      //explicitly set new values for element and its attributes
      XmlElement dbNewState = this.DbXML.CloneNode(true) as XmlElement;
      T element = new T();
      string idAttribute = string.Empty;
      string elementName = SCUtils.NodeNamesByTypes[element.NodeType];

      XmlNodeList removeNodes = dbNewState.SelectNodes(elementName);
      foreach (XmlNode node in removeNodes)
        dbNewState.RemoveChild(node);
      foreach (XmlNode childNode in dbNewState.ChildNodes)
      {
        if (childNode.NodeType == XmlNodeType.Element)
        {
          // Writes each non-item child's inner XML, then each of its attributes under its own
          // path.
          m_systemConfig.SetValue(xPath + "/" + childNode.LocalName, childNode.InnerXml);
          foreach (XmlAttribute childNodeAttribute in childNode.Attributes)
          {
            if (childNodeAttribute.Name != idAttribute)
              m_systemConfig.SetValue(xPath + "/" + childNode.LocalName + "/@" + childNodeAttribute.Name, childNodeAttribute.Value);
          }
        }
      }

      idAttribute = string.Empty;
      // Writes the collection node's own attributes, except the ID attribute whose name GetIDName
      // returns.
      SCUtils.GetIDName(this.CurrentXML, out idAttribute);
      foreach (XmlAttribute attr in this.CurrentXML.Attributes)
      {
        if (attr.Name != idAttribute)
          m_systemConfig.SetValue(xPath + "/@" + attr.Name, attr.Value);
      }

      //sync collection items
      SCUtils.GetIDName(element.NodeType, out idAttribute);
      // Deletes each removed ID with a predicate path; for example, element name item with ID
      // attribute id and key 5 gives {xPath}/item[@id='5'].
      foreach (string toRemove in this.m_toRemove)
      {
        string strElementXpath = xPath + "/" + elementName;
        // The check sits inside the loop, so it only throws when there is at least one removal.
        if (string.IsNullOrEmpty(idAttribute))
          throw new Exception("Collection elements must have id attribtue");
        m_systemConfig.RemoveValue(xPath + "/" + elementName + string.Format("[@{0}='{1}']", idAttribute, toRemove));
      }

      // Added and updated items sync themselves. IDs no longer present return null from the
      // indexer and are skipped.
      List<string> synced = new List<string>(this.m_toAdd);
      synced.AddRange(this.m_toUpdate);
      foreach (string toUpdate in synced)
      {
        T syncItem = this[toUpdate];
        if (syncItem != null)
          syncItem.Sync();
      }

      m_outOfSync = false;

      // Assigns fresh lists rather than clearing the old ones, matching the swap-on-write handling
      // elsewhere.
      this.m_toRemove = new List<string>();
      this.m_toAdd = new List<string>();
      this.m_toUpdate = new List<string>();

      this.SendSynchronized(this);

      return true;
    }

    /// <summary>
    /// Seed for the default IDs issued by CanAdd; it increments on every call.
    /// </summary>
    protected int m_nextID = 0;

    /// <summary>
    /// Marks the item as unordered with OrderID -1 and drops the sorted cache. Subclasses can
    /// override it.
    /// </summary>
    protected virtual void ItemRemoved(T item, string key)
    {
      item.OrderID = -1;
      m_sortedArray = null;
      item.synchronized += SendSynchronized;
    }
    /// <summary>
    /// Removes by the item's ID and records that ID for the next Sync even when it was not stored.
    /// Returns whether an entry was actually removed.
    /// </summary>
    public bool Remove(T toRemove)
    {      
      T outvalue;
      bool removed = m_elementsDict.TryRemove(toRemove.ID, out outvalue);
      if (!m_toRemove.Contains(toRemove.ID))
      {
        List<string> toRem = new List<string>(m_toRemove);
        toRem.Add(toRemove.ID);
        m_toRemove = toRem;
      }
      if (removed)
        ItemRemoved(outvalue, toRemove.ID);
      m_sortedArray = null;
      m_outOfSync = true;
      return removed;
    }
    /// <summary>
    /// Same as the item overload, but keyed directly by the ID string.
    /// </summary>
    public bool Remove(string key)
    {
      T toRemove;
      bool removed = m_elementsDict.TryRemove(key, out toRemove);
      if (!m_toRemove.Contains(key))
      {
        List<string> toRem = new List<string>(m_toRemove);
        toRem.Add(key); m_toRemove = toRem;
      }
      if (removed)
        ItemRemoved(toRemove, key);
      m_outOfSync = true;

      return removed;
    }

    /// <summary>
    /// Gives a new item the next OrderID so it sorts after the existing items, resets the cache and
    /// subscribes the item's sync notifications.
    /// </summary>
    protected virtual void ItemAdded(T item, string key)
    {
      item.OrderID = sortCount++;
      m_sortedArray = null;
      item.synchronized += SendSynchronized;
    }

    /// <summary>
    /// The default admission always accepts and issues sequential IDs 0, 1, 2 and so on. Subclasses
    /// can refuse an item or supply their own ID.
    /// </summary>
    protected virtual bool CanAdd(string xml, out string id)
    {
      id = this.m_nextID++.ToString();
      return true;
    }

    /// <summary>
    /// Returns null when CanAdd refuses. Otherwise it builds a node named for T and sets the ID
    /// attribute when GetIDName finds a name for T under this collection's type. It fills the node
    /// with the given inner XML and creates the item as out of sync.
    /// </summary>
    public T Add(string innerXml)
    {
      T item = null;

      string strIDValue;
      if (CanAdd(innerXml, out strIDValue))
      {
        item = new T();
        XmlElement element = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[item.NodeType]);

        string name = string.Empty;
        if (SCUtils.GetIDName(item.NodeType, this.NodeType, out name))
        {
          element.SetAttribute(name, strIDValue);
        }

        // Setting InnerXml replaces only the children, so the ID attribute set above remains.
        element.InnerXml = innerXml;

        item.Create(element, m_systemConfig, true);

        // An existing item with the same ID is replaced.
        m_elementsDict.AddOrUpdate(item.ID, item, (string oldKey, T oldValue) => item);

        ItemAdded(item, item.ID);

        if (!m_toAdd.Contains(item.ID))
        {
          List<string> toAdd = new List<string>(m_toAdd);
          toAdd.Add(item.ID);
          m_toAdd = toAdd;
        }

        m_outOfSync = true;
        m_sortedArray = null;
        return item;
      }
      return item;
    }
    /// <summary>
    /// Stores a new T created from the item's CurrentXML rather than the passed instance. A null
    /// item is ignored.
    /// </summary>
    public void Add(T item)
    {
      if (item == null)
        return;
      T added = new T();
      added.Create(item.CurrentXML, m_systemConfig, true);
      m_elementsDict.AddOrUpdate(added.ID, added, (string oldKey, T oldValue) => added);

      ItemAdded(added, added.ID);

      if (!m_toAdd.Contains(item.ID))
      {
        List<string> toAdd = new List<string>(m_toAdd);
        toAdd.Add(item.ID);
        m_toAdd = toAdd;
      }

      m_outOfSync = true;
      m_sortedArray = null;
    }

    /// <summary>
    /// Unsubscribes and disposes each item, empties the dictionary and restarts OrderID numbering
    /// at 0. The pending add, remove and update lists are left as they are.
    /// </summary>
    public virtual void Clear()
    {
      List<string> arrKeys = new List<string>(this.m_elementsDict.Keys);
      foreach (string key in arrKeys)
      {
        T value = null;
        if (this.m_elementsDict.TryGetValue(key, out value))
        {
          if (value != null)
          {
            value.synchronized -= new Synchronized(SendSynchronized);
            value.Dispose();
          }
        }
      }
      m_elementsDict.Clear();
      this.sortCount = 0;
      m_sortedArray = null;
    }
    /// <summary>
    /// Makes Elements re-sort on its next read, for example after callers change OrderIDs.
    /// </summary>
    public void Resort()
    {
      m_sortedArray = null;
    }

    /// <summary>
    /// The getter returns null for unknown keys. The setter only replaces an existing entry,
    /// ignores unknown keys, and touches neither the pending lists nor OrderID.
    /// </summary>
    public T this[string key]
    {
      get
      {
        T value = null;
        this.m_elementsDict.TryGetValue(key, out value);
        return value;
      }
      set
      {
        T old = null;
        if (m_elementsDict.TryGetValue(key, out old))
        {
          m_elementsDict.AddOrUpdate(key, value, (string k, T v) => value);
        }
      }
    }

    public ISCXmlElement GetById(string id)
    {
      return this[id];
    }

    /// <summary>
    /// Starts tasks that drain the shared queue and returns them unawaited. There is one task per
    /// processor, or four times that above 2000 nodes; for example, 8 cores and 2500 nodes give 32
    /// tasks. Each dequeued element is created, given a running order number and stored by ID. An
    /// exception during creation is swallowed, and that node is dropped.
    /// </summary>
    protected Task[] GetElements(ISystemConfig systemConfig, bool outOfSync, ConcurrentDictionary<string, T> dict, ConcurrentQueue<XmlNode> nodeList)
    {
      int cnt = Environment.ProcessorCount;
      if (nodeList.Count > 2000)
        cnt = cnt * 4;
      Task[] tasks = new Task[cnt];

      int sort = 0;

      for (int i = 0; i < tasks.Length; i++)
      {
        tasks[i] = Task.Factory.StartNew(() =>
        {
          XmlElement selectedElement = null;
          XmlNode selectedChild = null;
          while (nodeList.TryDequeue(out selectedChild))
          {

            int order = Interlocked.CompareExchange(ref sort, 0, 0);
            Interlocked.Increment(ref sort);

            // sortCount also advances once per dequeued node, non-element nodes included, so later
            // Adds get OrderIDs past the loaded range.
            Interlocked.Increment(ref this.sortCount);
            selectedElement = selectedChild as XmlElement;
            if (selectedElement != null)
            {
              try
              {

                T dictElement = new T();
                dictElement.Create(selectedElement, systemConfig, outOfSync);
                dictElement.OrderID = order;
                dict.AddOrUpdate(dictElement.ID, dictElement, (oldKey, oldVal) => dictElement);
              }
              catch { }
            }
          }
        });
      }
      return tasks;
    }

    /// <summary>
    /// Below 100 nodes, elements are created one by one and a repeated ID keeps its first
    /// occurrence. On the parallel path, the last one stored wins.
    /// </summary>
    protected ConcurrentDictionary<string, T> GetElements(ISystemConfig systemConfig, List<XmlNode> nodesList, bool outOfSync)
    {
      ConcurrentDictionary<string, T> dict = new ConcurrentDictionary<string, T>();
      if (nodesList.Count >= 100)
      {
        Task[] tasks = GetElements(systemConfig, outOfSync, dict, new ConcurrentQueue<XmlNode>(nodesList));
        Task.WaitAll(tasks);
      }
      else
      {
        foreach (XmlNode currChild in nodesList)
        {
          T element = new T();
          element.Create(currChild as XmlElement, systemConfig, outOfSync);
          if (!dict.ContainsKey(element.ID))
          {
            element.OrderID = sortCount++;
            dict.AddOrUpdate(element.ID, element, (oldKey, oldVal) => element);
          }
        }
      }
      m_sortedArray = null;
      return dict;
    }


    /// <summary>
    /// Collects the direct children whose local name matches T's node name and parses them. A null
    /// root yields an empty dictionary.
    /// </summary>
    public ConcurrentDictionary<string, T> GetElements(ISystemConfig systemConfig, XmlNode root, bool outOfSync)
    {
      T element = new T();
      if (root != null)
      {
        List<XmlNode> elements = new List<XmlNode>();
        foreach (XmlNode currChild in root.ChildNodes)
        {
          if (currChild.LocalName == SCUtils.NodeNamesByTypes[element.NodeType])
          {
            elements.Add(currChild);
          }
        }
        return GetElements(systemConfig, elements, outOfSync);
      }
      else
      {
        return new ConcurrentDictionary<string, T>();
      }
    }

    /// <summary>
    /// Lazily created instance used only to read T's node type.
    /// </summary>
    public ISCXmlElement CollectionElement
    {
      get
      {
        if (m_collectionElement == null)
          m_collectionElement = new T();
        return m_collectionElement;
      }
    }
    /// <summary>
    /// slouzi pro rychle ziskani nazvu elementu a nazvu atributu pro id
    /// </summary>
    private T m_collectionElement;

    /// <summary>
    /// Starts from a clone of DbXML, removes the item nodes and inserts the current items' XML in
    /// OrderID order. The items go right after the element sibling that preceded the first original
    /// item, or are appended when there is none. Other children keep their positions.
    /// </summary>
    public override XmlElement CurrentXML
    {
      get
      {
        XmlElement currXML = this.DbXML.CloneNode(true) as XmlElement;
        SetPrivilages(currXML);
        XmlNodeList nodesList = currXML.SelectNodes(SCUtils.NodeNamesByTypes[CollectionElement.NodeType]);
        XmlElement lastElem = null;
        if (nodesList.Count > 0)
        {
          XmlNode beforeElement = nodesList[0].PreviousSibling;
          while (beforeElement != null && beforeElement.NodeType != XmlNodeType.Element)
            beforeElement = beforeElement.PreviousSibling;
          lastElem = beforeElement as XmlElement;
        }

        foreach (XmlNode node in nodesList)
          currXML.RemoveChild(node);

        StringBuilder collElements = new StringBuilder();
        foreach (T element in this.Elements)
        {
          if (element != null && element.CurrentXML != null)
            collElements.Append(element.CurrentXML.OuterXml);
        }
        // Parses the items' XML into a temporary element of the same document so the nodes can be
        // moved into currXML.
        XmlElement tmp = currXML.OwnerDocument.CreateElement("tmp");
        tmp.InnerXml = collElements.ToString();
        XmlNodeList sortedElements = tmp.SelectNodes(SCUtils.NodeNamesByTypes[CollectionElement.NodeType]);
        foreach (XmlNode sortedElement in sortedElements)
        {
          if (lastElem != null)
          {
            currXML.InsertAfter(sortedElement, lastElem);
          }
          else
          {
            currXML.AppendChild(sortedElement);
          }
          // Each inserted item becomes the new anchor, which keeps the items in sorted order.
          lastElem = sortedElement as XmlElement;
        }

        return currXML;
      }
    }
  }
}
