/*
 * Keeps the recording settings read from a hard-disk device as parsed objects: one partition
 * geometry object plus six Hashtables keyed by the ushort descriptor number. The tables hold
 * partition file info, primary and secondary partition properties, recorder and alarm timetables,
 * and span partition alarm properties. Each Parse method takes the raw bytes for one descriptor
 * from an RcpPlusValue and keeps its table in step with them: bytes that are present create or
 * refresh the entry, and missing or empty bytes remove it. PartitionCount reads the primary
 * property table, and Dispose empties the tables and drops the geometry.
 */
using System;
using System.Collections;
using Britetec.VidosLite.ConfigManager.RcppTools;

/// <summary>
/// 
/// This class wraps the memory layout of recording settings read from a HD device into a
/// neat object.
/// 
///</summary> 

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class RecordingSettingsDump
    {
        #region Construction Destruction

        #region IDisposable Members

        /// <summary>
        /// The tables are cleared in place rather than replaced, so a caller still holding a table
        /// from a property getter sees it empty. The geometry becomes null, so its getter returns
        /// null until ParseHDPartitionGeo recreates it.
        /// </summary>
        public void Dispose()
        {
            if (m_HDPartitionFileInfo != null)
                m_HDPartitionFileInfo.Clear();
            if (m_HDPartitionPropSecondary != null)
                m_HDPartitionPropSecondary.Clear();
            if (m_HDPartitionProp != null)
                m_HDPartitionProp.Clear();
            if (m_HDRecorderTimetable != null)
                m_HDRecorderTimetable.Clear ();
            if (m_HDAlarmTimetable != null)
                m_HDAlarmTimetable.Clear();
            if (m_spanPartitionPropAlarm != null)
                m_spanPartitionPropAlarm.Clear();
            m_HDPartitionGeo = null;
        }
        #endregion
        #endregion

        private HDPartitionGeo m_HDPartitionGeo = new HDPartitionGeo(); 
        public HDPartitionGeo HDPartitionGeo {
            get => m_HDPartitionGeo;
            set => m_HDPartitionGeo = value;
        }

        /// <summary>
        /// Entries are HDPartitionFileInfo objects keyed by a boxed ushort descriptor. The setter
        /// replaces the whole table, and setting it to null makes the Parse method throw on
        /// ContainsKey.
        /// </summary>
        private Hashtable m_HDPartitionFileInfo = new Hashtable();
        public Hashtable HDPartitionFileInfo {
            get => m_HDPartitionFileInfo;
            set => m_HDPartitionFileInfo = value;
        }

        /// <summary>
        /// Values are HDPartitionProp objects keyed by a boxed ushort. PartitionCount unboxes every
        /// key as ushort, so a key of any other type (an int, for example) stored through the
        /// setter makes it throw InvalidCastException.
        /// </summary>
        private Hashtable m_HDPartitionProp = new Hashtable();
        public Hashtable HDPartitionProp {
            get => m_HDPartitionProp;
            set => m_HDPartitionProp = value;
        }

        /// <summary>
        /// Holds the same HDPartitionProp type as the primary table, but PartitionCount does not
        /// read it.
        /// </summary>
        private Hashtable m_HDPartitionPropSecondary = new Hashtable();
        public Hashtable HDPartitionPropSecondary {
            get => m_HDPartitionPropSecondary;
            set => m_HDPartitionPropSecondary = value;
        }

        /// <summary>
        /// Both timetables hold HDTimeTable values keyed by descriptor.
        /// </summary>
        private Hashtable m_HDRecorderTimetable = new Hashtable();
        public Hashtable HDRecorderTimetable {
            get => m_HDRecorderTimetable;
            set => m_HDRecorderTimetable = value;
        }

        private Hashtable m_HDAlarmTimetable = new Hashtable();
        public Hashtable HDAlarmTimetable {
            get => m_HDAlarmTimetable;
            set => m_HDAlarmTimetable = value;
        }

        private Hashtable m_spanPartitionPropAlarm = new Hashtable();
        public Hashtable SpanPartitionPropAlarm {
            get => m_spanPartitionPropAlarm;
            set => m_spanPartitionPropAlarm = value;
        }
        
        /// <summary>
        /// Counts entries whose key is not 0 and whose property has a positive Size and a non-empty
        /// Name. For example, keys 0, 1 and 2, where entry 2 has Size 0, give a count of 1: key 0
        /// is skipped by its key and entry 2 by its size.
        /// </summary>
        public int PartitionCount {
            get
            {
                var count = 0;
                foreach (DictionaryEntry entry in m_HDPartitionProp) {
                    if ((ushort)entry.Key != 0) {
                        var prop = (HDPartitionProp)entry.Value;
                        if (prop != null && prop.Size > 0 && (prop.Name.Length > 0)) {
                            count++;
                        }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Unlike the table parsers, it takes the bytes directly and never removes anything. A null
        /// geometry left by Dispose is recreated before Set is called.
        /// </summary>
        public void ParseHDPartitionGeo (byte[] arr)
        {
            if (m_HDPartitionGeo == null)
                m_HDPartitionGeo = new HDPartitionGeo();
            m_HDPartitionGeo.Set(arr);
        }

        /// <summary>
        /// Null or empty bytes for numDesc mean the descriptor is absent, so its entry is removed.
        /// Otherwise an existing object is updated through Set, keeping the same instance, or a new
        /// one is added. The other Parse methods follow the same pattern on their own tables.
        /// </summary>
        public void ParseHDPartitionFileInfo (RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);

            if ((arr == null) || (arr.Length == 0)) {
                if (m_HDPartitionFileInfo.ContainsKey (numDesc)) {
                    m_HDPartitionFileInfo.Remove (numDesc);
                }
                return;
            } 

            // The cast in the update branch assumes each table holds only its own type; an entry
            // of another type stored through the setter throws InvalidCastException here.
            if (m_HDPartitionFileInfo.ContainsKey (numDesc)) {
                ((HDPartitionFileInfo)m_HDPartitionFileInfo [numDesc]).Set (arr);
            } else {
                // Of all the stored types, only this one receives the descriptor number as well as
                // the bytes.
                m_HDPartitionFileInfo.Add (numDesc, new HDPartitionFileInfo (numDesc, arr));
            }
        }

        public void ParseHDPartitionProp(RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);
            if ((arr == null) || (arr.Length == 0)) {
                if (m_HDPartitionProp.ContainsKey (numDesc)) {
                    m_HDPartitionProp.Remove (numDesc);
                }
                return;
            } 

            if (m_HDPartitionProp.ContainsKey (numDesc)) {
                ((HDPartitionProp)m_HDPartitionProp [numDesc]).Set (arr);
            } else {
                m_HDPartitionProp.Add (numDesc,  new HDPartitionProp (arr));
            }
        }

        public void ParseHDPartitionPropSecondary (RcpPlusValue rcppValue, ushort numDesc)
        {
            var arr = rcppValue.GetByteArray (numDesc);

            if (arr == null || arr.Length == 0) {
                if (m_HDPartitionPropSecondary.ContainsKey (numDesc)) {
                    m_HDPartitionPropSecondary.Remove (numDesc);
                }
                return;
            }

            if (m_HDPartitionPropSecondary.ContainsKey (numDesc)) {
                ((HDPartitionProp)m_HDPartitionPropSecondary [numDesc]).Set (arr);
            } else {
                m_HDPartitionPropSecondary.Add (numDesc, new HDPartitionProp (arr));
            }
        }

        public void ParseHDRecorderTimetable(RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray(numDesc);

            if ((arr == null) || (arr.Length == 0)) {
                if (m_HDRecorderTimetable.ContainsKey (numDesc)) {
                    m_HDRecorderTimetable.Remove(numDesc);
                }
                return;
            } 

            if (m_HDRecorderTimetable.ContainsKey (numDesc)) {
                ((HDTimeTable)m_HDRecorderTimetable [numDesc]).Set(arr);
            } else {
                 m_HDRecorderTimetable.Add(numDesc, new HDTimeTable(arr));
            }
        
        }

        public void ParseHDAlarmTimetable (RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray (numDesc);

            if ((arr == null) || (arr.Length == 0)) {
                if (m_HDAlarmTimetable.ContainsKey (numDesc)) {
                    m_HDAlarmTimetable.Remove (numDesc);
                }
                return;
            } 

            if (m_HDAlarmTimetable.ContainsKey (numDesc)) {
                ((HDTimeTable)m_HDAlarmTimetable [numDesc]).Set (arr);
            } else {
                m_HDAlarmTimetable.Add (numDesc, new HDTimeTable (arr));
            }

        }

        public void  ParseSpanPartitionPropAlarm (RcpPlusValue rcppValue, ushort numDesc)
        {
            byte[] arr = rcppValue.GetByteArray (numDesc);

            if ((arr == null) || (arr.Length == 0)) {
                if (m_spanPartitionPropAlarm.ContainsKey (numDesc)) {
                    m_spanPartitionPropAlarm.Remove (numDesc);
                }
                return;
            } 

            if (m_spanPartitionPropAlarm.ContainsKey (numDesc)) {
                ((SpanPartitionPropAlarm)m_spanPartitionPropAlarm [numDesc]).Set (arr);
            } else {
                m_spanPartitionPropAlarm.Add (numDesc, new SpanPartitionPropAlarm (arr));
            }

        }
    }
}
