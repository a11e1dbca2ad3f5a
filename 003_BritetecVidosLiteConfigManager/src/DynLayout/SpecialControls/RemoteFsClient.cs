/*
 * Runs a remote file system session for an FTP or Dropbox account on a device, using asynchronous
 * device reads and writes, and reports each outcome through the statuschanged event. Every request
 * builds a ValueOptions whose callback is DeviceValueResponse and whose tag is an EventArgs
 * carrying the path or folder name. The reply is matched back by comparing its id with the command
 * prefix plus the account or session id. Connect must finish first: its reply stores the session
 * id that every later command appends, and until then that id is 0. Listing replies arrive as
 * bytes and are parsed into FsItem lists according to the account type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class RemoteFsClient
    {
        /// <summary>
        /// Carries one request's context and outcome: it travels as the ValueOptions tag, is filled
        /// with Status (and FileList for listings) when the reply arrives, and is then handed to
        /// statuschanged.
        /// </summary>
        public class EventArgs
        {
            public StatusEn Status;
            public List<FsItem> FileList;
            /// <summary>
            /// Path or folder name the request was made for; delete and create replies raise events
            /// only when this is non-empty.
            /// </summary>
            public string ID = "";

            public EventArgs()
            {
            }

            public EventArgs(String id)
            {
                ID = id;
            }
        }

        public class FsItem
        {
            public TypeEn Type;
            public string Name = "";

            public FsItem() { }

            public FsItem(TypeEn type, string name)
            {
                Type = type;
                Name = name;
            }

            public enum TypeEn
            {
                None,
                Directory,
                File,
                /// <summary>
                /// Given to an FTP listing line whose only token starts with "..."; such an entry
                /// is always named "...".
                /// </summary>
                OverflowFlag
            }
        }

        public enum StatusEn
        {
            None,
            Connected,
            ConnectFailed,
            Disconnected,
            DisconnectFailed,
            GetFileListDone,
            GetFileListFailed,
            ChangeDirDone,
            ChangeDirFailed,
            DeleteSuccess,
            DeleteFailed,
            CreateSuccess,
            CreateFailed,
        }

        private ConfAccountSettingsTypeEn m_type;
        private IDevice                   m_device;
        /// <summary>
        /// Appended only to the start-client command; every other command appends the session id
        /// returned by that read.
        /// </summary>
        private UInt16                    m_accountID;

        public Boolean Connected        { get { return m_connected; } }
        public delegate void StatuschangedEvent(RemoteFsClient sender, EventArgs e);
        public event         StatuschangedEvent statuschanged;

        /// <summary>
        /// Set by Dispose; every response handler checks it first and drops replies that arrive
        /// afterwards.
        /// </summary>
        private bool    m_dispose;
        private bool    m_connected;
        /// <summary>
        /// Zero until a Connect reply arrives and set back to zero by a successful stop reply; it
        /// is part of every command id after Connect, so reply matching depends on it not changing
        /// while requests are pending.
        /// </summary>
        private UInt16  m_clientSessionId;

        public RemoteFsClient(UInt16 accountID, ConfAccountSettingsTypeEn type, IDevice device)
        {
            m_accountID = accountID;
            m_type = type;
            m_device = device;
        }

        /// <summary>
        /// Command id prefixes; the account or session id is appended as decimal text to form the
        /// full id, and replies are recognised by comparing against the same concatenation.
        /// </summary>
        const string CONF_START_CLIENT      = "rcpp:0B200230n";
        const string CONF_STOP_CLIENT       = "rcpp:0B210231n";
        const string CONF_ACCOUNT_LIST      = "rcpp:0B1D0C30n";
        const string CONF_FTP_CWD           = "rcpp:0B1E1031n";
        const string CONF_ACCOUNTS_DELETE_FOLDER   = "rcpp:0B6F0C31n";
        const string CONF_ACCOUNTS_CREATE_FOLDER   = "rcpp:0B6C0C31n";
        const string CONF_FTP_CDUP          = "rcpp:0x0B1F1031n";

        public void Dispose()
        {
            // Set before disconnecting, so the reply to the stop request sent below is ignored.
            m_dispose = true;
            if (m_device != null)
            {
                if (m_connected)
                    Disconnect();
                // With the device cleared, every public request method returns at once without
                // sending anything.
                m_device = null;
            }
        }

        /// <summary>
        /// Reads the start-client value for this account with a 60 second timeout; the reply
        /// supplies the session id through DeviceValueResponse and raises Connected or
        /// ConnectFailed.
        /// </summary>
        public void Connect()
        {
            if (m_device == null) return;

            ValueOptions vo = GetValueOptions(new EventArgs());
            vo.ReadTimeout = 60 * 1000;
            m_device.ReadDeviceValue(CONF_START_CLIENT + m_accountID, vo);
        }

        /// <summary>
        /// Writes 0 to the stop-client value of the current session; a write error reaches
        /// RcppDeviceClass_rcpPlusRWError and raises DisconnectFailed.
        /// </summary>
        public void Disconnect()
        {
            if (m_device == null) return;

            ValueOptions vo = GetValueOptions(new EventArgs());
            vo.ReadTimeout = 60 * 1000;
            m_device.WriteDeviceValue(CONF_STOP_CLIENT + m_clientSessionId, 0, vo);
        }

        /// <summary>
        /// Encodes text as UTF-8 for the octet payloads of the list, delete and create requests, so
        /// non-ASCII characters take more than one byte each.
        /// </summary>
        Byte[] GetBytes(string str)
        {
            Byte[] bytes = new Byte[str.Length];
            bytes = Encoding.UTF8.GetBytes(str);
            return bytes;
        }

        /// <summary>
        /// Sends the path as an octet payload inside a read request; the reply bytes are parsed
        /// into the tag's FileList before GetFileListDone is raised, and the tag's ID keeps the
        /// path so handlers can tell which listing arrived.
        /// </summary>
        public void GetFileList(string path)
        {
            if (m_device == null) return;
            
            ValueOptions vo = GetValueOptions(new EventArgs(path));
            vo.ReadTimeout = 60 * 1000;
            m_device.ReadDeviceValue(CONF_ACCOUNT_LIST + m_clientSessionId, GetBytes(path), RcppDataType.POctet, vo); // id: 0x0B1D0C30
        }

        /// <summary>
        /// Writes the path as the new working directory; the tag keeps the path for the event that
        /// follows.
        /// </summary>
        public void ChangeDir(string path)
        {
            if (m_device == null) return;

            ValueOptions vo = GetValueOptions(new EventArgs(path));
            vo.ReadTimeout = 60 * 1000;
            m_device.WriteDeviceValue(CONF_FTP_CWD + m_clientSessionId, path, vo); // id: 0x0B1E1031
        }

        /// <summary>
        /// Requests the parent directory by writing "up"; no tag is attached, so both reply
        /// handlers return early and no status event follows this request.
        /// </summary>
        public void OneDirUP()
        {
            if (m_device == null) return;

            ValueOptions vo = GetValueOptions();
            vo.ReadTimeout = 60 * 1000;
            m_device.WriteDeviceValue(CONF_FTP_CDUP + m_clientSessionId, "up", vo); // id: 0x0B1F1031
        }
        /// <summary>
        /// Updates the connected flag from connection statuses, then raises statuschanged; with no
        /// subscriber it returns first, so Connected follows these statuses only while a handler is
        /// attached.
        /// </summary>
        private void SendStatusEvent(EventArgs e)
        {
            if (statuschanged == null)
              return;

            switch (e.Status)
            {
                case StatusEn.Connected:
                    m_connected = true;
                    break;
                case StatusEn.Disconnected:
                case StatusEn.ConnectFailed:
                case StatusEn.DisconnectFailed:
                    m_connected = false;
                    break;
            }

            statuschanged(this, e);
        }
        /// <summary>
        /// Deletes the folder at path; the tag ID is "/" plus the last path segment, e.g. "/a/b/c"
        /// gives "/c", and because it is never empty both DeleteSuccess and DeleteFailed can be
        /// raised.
        /// </summary>
        public void RemoveDir(string path)
        {
            if (m_device == null)
                return;

            ValueOptions vo = GetValueOptions(new EventArgs(("/" + (path.Substring(path.LastIndexOf(@"/") + 1, path.Length - (path.LastIndexOf(@"/") + 1))))));
            m_device.WriteDeviceValue(CONF_ACCOUNTS_DELETE_FOLDER + m_clientSessionId, GetBytes(path), vo);
        }
        /// <summary>
        /// Creates the folder at path; the tag ID is just the last segment, e.g. "/a/b/c" gives "c"
        /// and a path with no "/" is kept whole, while "/a/b/" gives "" and then neither
        /// CreateSuccess nor CreateFailed is raised, since both need a non-empty ID.
        /// </summary>
        public void CreateDir(string path)
        {
            if (m_device == null)
                return;

            ValueOptions vo = GetValueOptions(new EventArgs(path.Substring(path.LastIndexOf(@"/") + 1, path.Length - (path.LastIndexOf(@"/") + 1))));
            m_device.WriteDeviceValue(CONF_ACCOUNTS_CREATE_FOLDER + m_clientSessionId, GetBytes(path), vo);
        }
        /// <summary>
        /// Picks the parser by account type; an empty payload or a missing tag leaves FileList
        /// null, and so does any account type other than FTP and Dropbox.
        /// </summary>
        void ParseFileList(byte[] val, EventArgs ea)
        {
            if (val.Length == 0 || ea == null)
                return;

            switch (m_type)
            {
                case ConfAccountSettingsTypeEn.FTP:
                    ParseFileListFTP(ConvertArray.ToString(val),ea);
                    break;
                case ConfAccountSettingsTypeEn.Dropbox:
                    ParseFileListDropbox(val, ea);
                    break;
            }
        }

        /// <summary>
        /// Walks the Dropbox JSON reply through the JSON-to-XML reader: array elements show up as
        /// "item" elements, and the ".tag" key, which is not a valid XML name, shows up as an
        /// "a:item" element whose "item" attribute holds the original key.
        /// </summary>
        void ParseFileListDropbox(byte[] val, EventArgs ea)
        {
            ea.FileList = new List<FsItem>();

            XmlDocument xml = new XmlDocument();

            try
            {
                using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(val, XmlDictionaryReaderQuotas.Max))
                {
                    // Entry under construction; a new one starts at each "item" node and is added
                    // once both a name and a type have been seen, in either order.
                    FsItem item = null;
                    while (reader.Read())
                    {
                        string nodeName = reader.Name;

                        // Attributes of the current node, with the first value kept when a name
                        // repeats; only the "item" attribute is used, to recognise the ".tag" key.
                        var attributes = new Dictionary<string, string>();
                        if (reader.AttributeCount > 0)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (!attributes.ContainsKey(reader.Name))
                                {
                                    attributes.Add(reader.Name, reader.Value);
                                }
                            }
                        }

                        string value = String.Empty;

                        switch (nodeName)
                        {
                            case "item":
                                item = new FsItem();
                                break;
                            case "a:item":
                                {
                                    // Moves to the text node so ReadContentAsString returns the
                                    // tag value; values other than "file" and "folder" leave the
                                    // type at None, so the entry is not added.
                                    if (reader.Read())
                                    {
                                        value = reader.ReadContentAsString();
                                        string tag = String.Empty;
                                        if (item != null && attributes.TryGetValue("item", out tag) && tag == ".tag")
                                        {
                                            if (value == "file")
                                            {
                                                item.Type = FsItem.TypeEn.File;
                                            }
                                            if (value == "folder")
                                            {
                                                item.Type = FsItem.TypeEn.Directory;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "path_lower":
                                {
                                    if (reader.Read()) {
                                        value = reader.ReadContentAsString();
                                        // An empty path leaves the name unset, so the entry still
                                        // waits for a usable path_lower.
                                        if (item != null && !string.IsNullOrEmpty(value))
                                        {
                                            item.Name = PathFileTools.GetFileName(value);
                                        }
                                    }
                                    break;
                                }

                            case "root":
                            case "entries":
                                // do nothing
                                break;
                        }
                        // Adds the entry as soon as both parts are known and clears item, so any
                        // later keys are ignored until the next "item" node.
                        if (item != null && !string.IsNullOrEmpty(item.Name) && item.Type != FsItem.TypeEn.None)
                        {
                            ea.FileList.Add(item);
                            item = null;
                        }
                   }
                }

            }catch(Exception e)
            {
                // Entries added before the failure stay in FileList, and the caller still reports
                // GetFileListDone because the read itself succeeded.
                CmLog.Log(LoggingType.Error, "RemoteFsClient.ParseFileListDropbox: " + e.Message);
                return;
            }

            if (xml != null)
            {
                if (xml.FirstChild != null)
                {
                    if (xml.FirstChild.HasChildNodes)
                    {
                        foreach (XmlNode node in xml.FirstChild.ChildNodes)
                        {
                            switch (node.Name.ToLower())
                            {
                                case "entries":
                                    ParseFileListDropbox(node, ea);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the child nodes of an entries node, taking the type from a ".tag" node (compared
        /// in lower case) and the name from a "path_lower" node; an FsItem is added whenever both
        /// are set, and both are then cleared for the next entry.
        /// </summary>
        void ParseFileListDropbox(XmlNode root, EventArgs ea)
        {
            if (root == null)
                return;

            if (!root.HasChildNodes)
                return;

            string name = "";
            FsItem.TypeEn type = FsItem.TypeEn.None;

            foreach (XmlNode node in root.ChildNodes)
            {
                string nodeName = node.Name;
                
                switch (nodeName)
                {
                    case ".tag":
                        switch (node.InnerText.ToLower())
                        {
                            case "file":
                                type = FsItem.TypeEn.File;
                                break;
                            case "folder":
                                type = FsItem.TypeEn.Directory;
                                break;
                        }
                        break;
                    case "path_lower":
                        name = PathFileTools.GetFileName(node.InnerText);
                        break;
                }

                if (name.Length > 0 && type != FsItem.TypeEn.None)
                {
                    ea.FileList.Add(new RemoteFsClient.FsItem(type,name));
                    name = "";
                    type = FsItem.TypeEn.None;
                }
            }
        }
        void ParseFileListFTP(string val, EventArgs ea)
        {
            ea.FileList = new List<FsItem>();

            // Splits on CR and LF separately, so each CRLF pair leaves an empty piece that the
            // length check below skips.
            string[] strArr = val.Split("\r\n".ToCharArray());

            if (strArr == null || strArr.Length == 0)
                return;

            foreach (string s in strArr)
            {
                if (s.Length == 0)
                    continue;

                // Splits on spaces into at most nine fields with empty ones removed, so a
                // Unix-style line (permissions, links, owner, group, size, three date and time
                // fields, name) keeps any spaces inside the name in the ninth field, while a
                // DOS-style line yields four fields: date, time, <DIR> or size, name.
                string[] strEntry = s.Split(" ".ToCharArray(),9,StringSplitOptions.RemoveEmptyEntries);
                if (strEntry != null)
                {
                    FsItem.TypeEn type = FsItem.TypeEn.None;

                    // Lines with any other field count add nothing.
                    switch (strEntry.Length)
                    {
                        // Four fields: a third field containing <DIR> marks a directory, anything
                        // else a file.
                        case 4:
                            if (strEntry[3].Length == 0)
                                continue;

                            if (strEntry[2].Contains("<DIR>"))
                                type = FsItem.TypeEn.Directory;
                            else
                                type = FsItem.TypeEn.File;
                            ea.FileList.Add(new FsItem(type, strEntry[3]));
                            break;
                        case 1:
                            if (strEntry[0].StartsWith("..."))
                            {
                                type = FsItem.TypeEn.OverflowFlag;
                                ea.FileList.Add(new FsItem(type, "..."));
                            }
                            break;
                        // Nine fields: a leading "d" marks a directory and "-" a file; any other
                        // first character, such as "l", leaves the type at None but the entry is
                        // still added.
                        case 9:
                            if (strEntry[8].Length == 0)
                                continue;
                            if (strEntry[0].StartsWith("d"))
                                type = FsItem.TypeEn.Directory;
                            else if (strEntry[0].StartsWith("-"))
                                type = FsItem.TypeEn.File;
                            ea.FileList.Add(new FsItem(type, strEntry[8]));
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Handles successful writes; only the delete and create folder ids are recognised here,
        /// each needing a non-empty tag ID before an event is raised.
        /// </summary>
        void OnDeviceValueWritten(IDevice source, string id, ValueOptions vo)
        {
            if (m_dispose)
                return;

            if (vo == null)
                return;

            EventArgs arg = (EventArgs)vo.Tag;

            if (arg == null)
                return;

            if (id == CONF_ACCOUNTS_DELETE_FOLDER + m_clientSessionId && arg.ID != null && arg.ID.Length > 0)
            {
                arg.Status = StatusEn.DeleteSuccess;
                SendStatusEvent(arg);
            }
            if (id == CONF_ACCOUNTS_CREATE_FOLDER + m_clientSessionId && arg.ID != null && arg.ID.Length > 0)
            {
                arg.Status = StatusEn.CreateSuccess;
                SendStatusEvent(arg);
            }
        }

        /// <summary>
        /// Builds request options whose reply callback is DeviceValueResponse and whose tag comes
        /// back with the reply.
        /// </summary>
        ValueOptions GetValueOptions(object tag = null)
        {
            return new ValueOptions(DeviceValueResponse, tag);
        }

        /// <summary>
        /// Central reply dispatcher: errors go to RcppDeviceClass_rcpPlusRWError, successful writes
        /// to OnDeviceValueWritten, and read replies are matched by id against the current account
        /// and session ids.
        /// </summary>
        void DeviceValueResponse(string id, object val, ValueOptions vo)
        {
            if (m_dispose)
                return;

            if (vo == null)
                return;

            if (vo.Error)
            {
                RcppDeviceClass_rcpPlusRWError(id, val, vo);
                return;
            }

            if (!vo.IsReadOperation)
            {
                OnDeviceValueWritten(vo.Device, id, vo);
                return;
            }

            EventArgs arg = (EventArgs)vo.Tag;

            if (arg == null)
                return;

            // The start-client reply must be a boxed UInt16; the cast below throws for any other
            // boxed type.
            if (id == CONF_START_CLIENT + m_accountID)
            {
                if (!vo.Error)
                {
                    // 12 bit accountID + 4 bit SessionID
                    m_clientSessionId = (UInt16)val;
                }
                arg.Status = vo.Error ? StatusEn.ConnectFailed : StatusEn.Connected;
                SendStatusEvent(arg);
                return;
            }

            if (id == CONF_STOP_CLIENT + m_clientSessionId)
            {
                if (!vo.Error)
                {
                    m_clientSessionId = 0;
                }
                arg.Status = vo.Error ? StatusEn.DisconnectFailed : StatusEn.Disconnected;
                SendStatusEvent(arg);
                return;
            }

            // Parses the listing into the tag before raising the event, so handlers read FileList
            // from the EventArgs they receive.
            if (id == CONF_ACCOUNT_LIST + m_clientSessionId)
            {
                if (!vo.Error)
                {
                    ParseFileList(val as byte[], arg);
                }
                arg.Status = vo.Error ? StatusEn.GetFileListFailed : StatusEn.GetFileListDone;
                SendStatusEvent(arg);
                return;
            }

            if (id == CONF_FTP_CWD + m_clientSessionId)
            {
                arg.Status = vo.Error ? StatusEn.ChangeDirFailed : StatusEn.ChangeDirDone;
                SendStatusEvent(arg);
            }

        }

        /// <summary>
        /// Maps a failed request to its failure status by id; the connect, stop, list and
        /// change-directory checks exclude one another, while delete and create are checked
        /// separately and also need a non-empty tag ID.
        /// </summary>
        void RcppDeviceClass_rcpPlusRWError(string id, object val, ValueOptions vo)
        {
            if (m_dispose)
                return;

            if (vo == null)
                return;

            EventArgs arg = (EventArgs)vo.Tag;

            if (arg == null)
                return;

            if (id == CONF_START_CLIENT + m_accountID)
            {
                arg.Status = StatusEn.ConnectFailed;
                SendStatusEvent(arg);
            }
            else if (id == CONF_STOP_CLIENT + m_clientSessionId)
            {
                arg.Status = StatusEn.DisconnectFailed;
                SendStatusEvent(arg);
            }
            else if (id == CONF_ACCOUNT_LIST + m_clientSessionId)
            {
                arg.Status = StatusEn.GetFileListFailed;
                SendStatusEvent(arg);
            }
            else if (id == CONF_FTP_CWD + m_clientSessionId)
            {
                arg.Status = StatusEn.ChangeDirFailed;
                SendStatusEvent(arg);
            }
            if (id == CONF_ACCOUNTS_DELETE_FOLDER + m_clientSessionId && arg.ID != null && arg.ID.Length > 0)
            {
                    arg.Status = StatusEn.DeleteFailed;
                    SendStatusEvent(arg);
            }
            if (id == CONF_ACCOUNTS_CREATE_FOLDER + m_clientSessionId && arg.ID != null && arg.ID.Length > 0)
            {
                    arg.Status = StatusEn.CreateFailed;
                    SendStatusEvent(arg);
            }
        }
    }
        
}
