/*
 * Keeps an in-memory copy of user and group accounts for each ISystemConfig, keyed by that config
 * object. ReadDatabase and ReloadDatabase parse the XML under "/system" into a DatabaseSet.
 * GetGroup and GetUser look up entries or create them in that set. WriteDatabase serialises the
 * set back to "/system/users" and waits for the database's change reply. Read, reload and write
 * lock the shared dictionary, while the lookup methods read and change it without taking that
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Xml;
using System.Threading;
using System.Management;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Threading.Tasks;


namespace Britetec.VidosLite.ConfigManager.Utility
{
  public class UserManagementAssistent
  {
    /// <summary>
    /// The lock covers only fetching the reference; callers get the same dictionary the other
    /// methods change.
    /// </summary>
    public Dictionary<ISystemConfig, DatabaseSet> UserManagementData
    {
      get
      {
        lock (m_management)
        {
          return m_management;
        }
      }
    }

    public class User
    {
      public string Name = "";
      public string Password = "";
      public int GroupID = 0;

      public User(int groupID, string name, string password)
      {
        this.GroupID = groupID;
        this.Name = name;
        this.Password = password;
      }
    }

    public class Group
    {
      public string Name = "";
      public int GroupID = 0;
      public uint Priority = 0;
      public uint Permission = 0;

      public Group(int groupID, string name, uint priority, uint permission)
      {
        this.Name = name;
        this.GroupID = groupID;
        this.Priority = priority;
        this.Permission = permission;
      }
    }

    /// <summary>
    /// Users are keyed by user name and Groups by group ID, so a later entry with the same key
    /// replaces an earlier one.
    /// </summary>
    public class DatabaseSet
    {
      public Dictionary<string, User> Users = new Dictionary<string, User>();
      public Dictionary<int, Group> Groups = new Dictionary<int, Group>();
    };

    /// <summary>
    /// One DatabaseSet per config object; ReadDatabase, ReloadDatabase and WriteDatabase lock this
    /// dictionary itself.
    /// </summary>
    private Dictionary<ISystemConfig, DatabaseSet> m_management = new Dictionary<ISystemConfig, DatabaseSet>();


    public UserManagementAssistent()
    {
    }

    // connects database (only if it is not connected) and returns if it is connected
    private bool ConnectDatabase(ISystemConfig systemConfig)
    {
      if (systemConfig.ConnectionStatus != SCDBConnectionStatus.Connected)
      {
        systemConfig.Connect();
        // Polls up to 20 times at 100 ms intervals, so a connect that has not finished within
        // about 2 seconds counts as failed.
        for (int i = 0; i < 20; i++)
        {
          if (systemConfig.ConnectionStatus == SCDBConnectionStatus.Connected)
            break;
          Thread.Sleep(100);
        }
      }

      if (systemConfig.ConnectionStatus != SCDBConnectionStatus.Connected)
        return false;
      return true;
    }

    public bool ReadDatabase(ISystemConfig systemConfig)
    {
      bool error = false;

      // Holding the lock while connecting means other read, reload and write calls wait out the
      // whole connect-and-poll time.
      lock (m_management)
      {
        // connect to database
        if (ConnectDatabase(systemConfig) == false)
        {
          return false;
        }

        // read database
        if (systemConfig == null)
          return false;

        // Entries already in the set are kept and merged, so a user removed from the database
        // stays here until ReloadDatabase clears the set.
        if (!m_management.ContainsKey(systemConfig))
        {
          m_management.Add(systemConfig, new DatabaseSet());
        }

        systemConfig.SafetyLock.EnterWriteLock();
        try
        {
          // The stored value can hold several sibling elements, so it is wrapped in a single
          // <system> root to parse as one XML document.
          string data = "<system>" + systemConfig.GetValue("/system", "") + "</system>";
          XmlDocument doc = new XmlDocument();
          doc.InnerXml = data;

          foreach (XmlNode node in doc.ChildNodes)
          {
            if (node.Name == "system")
            {
              foreach (XmlNode subNode0 in node.ChildNodes)
              {
                if (subNode0.Name == "users")
                {
                  foreach (XmlNode subNode1 in subNode0.ChildNodes)
                  {
                    if (subNode1.Name == "user")
                    {
                      // "user" and "group" elements both sit directly under "users", matching what
                      // GetDBString writes to "/system/users".
                      AddUser(systemConfig, subNode1);
                    }
                    else if (subNode1.Name == "group")
                    {
                      AddGroup(systemConfig, subNode1);
                    }
                  }
                }
              }
            }
          }
        }
        catch (Exception)
        {
          // Any parse or number-conversion failure ends the read with false, but users and groups
          // added before the failure stay in the set.
          error = true;
        }
        finally
        {
          systemConfig.SafetyLock.ExitWriteLock();
        }
      }

      return !error;
    }



    private void AddUser(ISystemConfig systemConfig, XmlNode node)
    {
      string name = "";
      int groupID = 0;
      string password = "";

      // A user without a "name" attribute is stored under the empty-string key.
      foreach (XmlAttribute att in node.Attributes)
      {
        if (att.Name == "name")
        {
          name = att.Value;
        }
      }
      // user node
      foreach (XmlNode attNode in node.ChildNodes)
      {
        if (attNode.Name == "password")
        {
          password = attNode.InnerText;
        }
        else if (attNode.Name == "group")
        {
          string groupIDString = attNode.InnerText;
          // Convert.ToInt32 throws on non-numeric text, which aborts the whole ReadDatabase pass;
          // a user without a group element keeps group 0.
          groupID = System.Convert.ToInt32(groupIDString);
        }
      }

      // create user
      User user = new User(groupID, name, password);

      // add to active lists
      if (m_management[systemConfig].Users.ContainsKey(name))
      {
        m_management[systemConfig].Users.Remove(name);
      }
      m_management[systemConfig].Users.Add(name, user);


    }

    private void AddGroup(ISystemConfig systemConfig, XmlNode node)
    {
      int id = 0;
      string name = "";
      uint priority = 0;
      uint permission = 0;

      foreach (XmlAttribute att in node.Attributes)
      {
        if (att.Name == "id")
        {
          string idString = att.Value;
          // A group without an "id" attribute gets ID 0, so several such groups overwrite each
          // other.
          id = System.Convert.ToInt32(idString);
        }
      }
      // group node
      foreach (XmlNode attNode in node.ChildNodes)
      {
        if (attNode.Name == "name")
        {
          name = attNode.InnerText;
        }
        else if (attNode.Name == "priority")
        {
          string priorityString = attNode.InnerText;
          priority = System.Convert.ToUInt32(priorityString);
        }
        else if (attNode.Name == "permissions")
        {
          string permissonString = attNode.InnerText;
          permission = System.Convert.ToUInt32(permissonString);
        }
      }

      // create group
      Group group = new Group(id, name, priority, permission);

      // add to active lists
      if (m_management[systemConfig].Groups.ContainsKey(id))
      {
        m_management[systemConfig].Groups.Remove(id);
      }
      m_management[systemConfig].Groups.Add(id, group);
    }


    /// <summary>
    /// Clearing first drops accounts deleted from the database, which a plain ReadDatabase keeps.
    /// The nested lock in ReadDatabase works because Monitor locks are reentrant. Returns
    /// ReadDatabase's result.
    /// </summary>
    public bool ReloadDatabase(ISystemConfig systemConfig)
    {
      lock (m_management)
      {
        // clear
        if (m_management.ContainsKey(systemConfig))
        {
          m_management[systemConfig].Groups.Clear();
          m_management[systemConfig].Users.Clear();
        }
        // reload 
        return ReadDatabase(systemConfig);
      }
    }



    public async Task<bool> WriteDatabase(ISystemConfig systemConfig, CancellationToken ct)
    {
      // Starts at count 0 so that WaitAsync blocks until the change handler releases it; it also
      // serves as the tag that marks this write's reply.
      var sem = new SemaphoreSlim(0, 1);

      lock (m_management)
      {
        // connect to database
        if (ConnectDatabase(systemConfig) == false)
        {
          return false;
        }

        DatabaseSet ds;
        if (!m_management.TryGetValue(systemConfig, out ds))
          return false;

        // create data string
        string data = GetDBString(ds);

        SystemConfig.SystemConfig.SCDBChangedEvent onChanged = null;
        // Replies tagged for other writes are ignored; the handler removes itself on the first
        // matching reply so it runs once.
        onChanged = (string dbID, SCDBChangedEventArgs args) =>
        {
          var tag = args.OTag as SemaphoreSlim;
          if (tag == null || tag != sem) return;

          if (args.Action == SCDBChangedEventArgs.ActionEn.ChangeReplyO && args.Xpath == "/system/users")
          {
            systemConfig.scDBChanged -= onChanged;
            if (tag.CurrentCount == 0) tag.Release();
          }
        };



        // write database
        systemConfig.scDBChanged += onChanged;
        systemConfig.SetValue("/system/users", data, sem);
      }

      try
      {
        // The 10-second wait runs outside the lock; cancellation throws, and the catch turns that
        // into false.
        await sem.WaitAsync(10000, ct);
      }
      catch
      {
        return false;
      }

      return !ct.IsCancellationRequested;
    }

    private string GetDBString(DatabaseSet ds)
    {
      string vmAccess = "";

      // All users come first, then all groups, concatenated with no wrapper element.
      foreach (User u in ds.Users.Values)
      {
        vmAccess += GetUserString(u);
      }
      foreach (Group g in ds.Groups.Values)
      {
        vmAccess += GetGroupString(g);
      }

      return vmAccess;
    }


    private string GetUserString(User u)
    {
      string data = "";

      // Names and passwords are XML-escaped so characters such as < or & do not break the document
      // read back by ReadDatabase.
      data += "<user name=\"" + System.Security.SecurityElement.Escape(u.Name) + "\">";
      data += "<password>" + System.Security.SecurityElement.Escape(u.Password) + "</password>";
      data += "<group>" + u.GroupID.ToString() + "</group>";
      data += "</user>";

      return data;
    }
    private string GetGroupString(Group g)
    {
      string data = "";

      data += "<group id=\"" + g.GroupID.ToString() + "\">";
      data += "<name>" + System.Security.SecurityElement.Escape(g.Name) + "</name>";
      data += "<priority>" + g.Priority.ToString() + "</priority>";
      data += "<permissions>" + g.Permission.ToString() + "</permissions>";
      data += "</group>";

      return data;
    }

    private bool GroupAvailable(DatabaseSet db, string groupName)
    {
      foreach (Group group in db.Groups.Values)
      {
        if (group.Name == groupName)
        {
          return true;
        }
      }
      return false;
    }

    private string GetGroupName(DatabaseSet db, int groupID)
    {
      foreach (Group g in db.Groups.Values)
      {
        if (g.GroupID == groupID)
        {
          return g.Name;
        }
      }
      // Returns "unknown" when no group has this ID, so GetGroup(int) then looks up, or creates, a
      // group with that name.
      Logger.Log("UserManagementAssisten->GetGroupName", "Could not find group ID: " + groupID.ToString());
      return "unknown";
    }

    public Group GetGroup(ISystemConfig systemConfig, int groupID)
    {
      DatabaseSet ds = null;
      if (!m_management.TryGetValue(systemConfig, out ds))
        return null;
      string name = GetGroupName(ds, groupID);
      return GetGroup(systemConfig, name);
    }

    public Group GetGroup(ISystemConfig systemConfig, string groupName)
    {

      // Used where the group with ID 101 is named "admin": a request for "administrator" is
      // matched against that group.
      string admingroup = "admin";
      DatabaseSet ds = null;
      if (!m_management.TryGetValue(systemConfig, out ds))
        return null;


      // New IDs start at 101, or at 1 on a SystemConfigServer.
      int newGroupID = 101;
      if (systemConfig is SystemConfigServer)
      {
        newGroupID = 1;
      }

      string gName = groupName;
      if (groupName == "administrator" && GetGroupName(ds, 101) == admingroup)
      {
        groupName = admingroup;
      }


      Group g = null;
      foreach (Group group in ds.Groups.Values)
      {
        if (group.Name == groupName)
        {
          g = group;
          break;
        }

        // If no group matches, every ID is scanned and the new ID ends up one above the highest:
        // with groups 101 and 102 it becomes 103.
        if (group.GroupID >= newGroupID)
          newGroupID = group.GroupID + 1;
      }

      if (g == null)  // does not exist
      {
        // New groups get priority 2, and their permission is then set to all bits.
        g = new UserManagementAssistent.Group(newGroupID, groupName, 2, 2);
        g.Permission = uint.MaxValue;
        ds.Groups.Add(newGroupID, g);
      }

      // Group 101 is always renamed "administrator", even when it was found under "admin".
      if (g.GroupID == 101)
      {
        g.Name = "administrator";
      }


      // add a user to make the group persistent
      if (systemConfig is SystemConfigServer && g.GroupID == 1)
      {
        UserManagementAssistent.User user = GetUser(systemConfig, "srvadmin", g.GroupID);
      }
      else
      {
        UserManagementAssistent.User user = GetUser(systemConfig, gName, g.GroupID);
      }


      return g;
    }

    public User GetUser(ISystemConfig systemConfig, string userName, int groupID)
    {
      DatabaseSet ds = null;
      if (!m_management.TryGetValue(systemConfig, out ds))
        return null;

      User u = null;
      // An existing user keeps its password and is moved to the given group; a new user gets an
      // empty password.
      if (!ds.Users.TryGetValue(userName, out u))
      {
        u = new UserManagementAssistent.User(groupID, userName, "");
        ds.Users.Add(userName, u);
      }
      else
      {
        u.GroupID = groupID;
      }

      return u;
    }



    public bool GroupExists(string groupName, ISystemConfig systemConfig)
    {
      DatabaseSet ds = null;
      if (!m_management.TryGetValue(systemConfig, out ds))
        return false;

      foreach (Group group in ds.Groups.Values)
      {
        if (group.Name == groupName)
        {
          return true;
        }
      }
      return false;
    }

  }
}
