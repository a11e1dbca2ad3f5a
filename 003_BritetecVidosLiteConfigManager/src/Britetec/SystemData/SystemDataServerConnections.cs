using System.Collections;
using System.Collections.Generic;

namespace Britetec.SystemData
{
    //////////////////////////////////////////////////////////////////////
    //
    //  SystemDataServerConnections
    //
    // Manages a list of server connections.
    //
    //////////////////////////////////////////////////////////////////////
    
    /// <summary>
    /// The collection of server connections.
    /// </summary>
    public class SystemDataServerConnections : Hashtable
    {
        /// <summary>
        /// Occurs when a new server connection is added.
        /// </summary>
        public event ServerConnectionChangedEvent ServerConnectionAdded;

        /// <summary>
        /// Occurs when a server connection is deleted.
        /// </summary>
        public event ServerConnectionChangedEvent ServerConnectionRemoved;

        /// <summary>
        /// Describes a server connection change event.
        /// </summary>
        public delegate void ServerConnectionChangedEvent(string id, SystemDataServerClient client);

        /// <summary>
        /// Returns a server connection.
        /// </summary>
        public new SystemDataServerClient this[object key]
        {
            // Returns null for a missing key or for a value that is not a SystemDataServerClient.
            get { return base[key] as SystemDataServerClient; }
            // The indexer setter raises no added or removed event. Only Add and Remove notify
            // listeners.
            set { base[key] = value; }
        }

        /// <summary>
        /// Adds a new server connection.
        /// </summary>
        public void Add(object key, SystemDataServerClient value)
        {
            // A duplicate key throws from the Hashtable before any event fires. Keys that are not
            // strings reach handlers as null ids.
            base.Add(key, value);
            if (ServerConnectionAdded != null)
            {
                ServerConnectionAdded((key as string), value);
            }
        }

        /// <summary>
        /// Removes a server connection.
        /// </summary>
        public override void Remove(object key)
        {
            // The client is fetched before it is removed so handlers still receive it. A missing
            // key raises the event with a null client.
            SystemDataServerClient value = base[key] as SystemDataServerClient;
            base.Remove(key);
            if (ServerConnectionRemoved != null)
            {
                ServerConnectionRemoved((key as string), value);
            }
        }
    }
}
