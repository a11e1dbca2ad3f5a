/*
 * Holds one value collection per device, plus a shared record of changed controls, and sends each
 * collection's pending read and write items to its device. SendDeviceValues orders items by
 * priority and issues reads and writes directly. In sequence mode it chains writes that have a
 * callback, so each one starts only after the previous reply. Replies come back through
 * ProcessValue to the collection for the reply's device, which removes the answered item. RWDone
 * reports when every collection is empty, and RWDoneErrorMessages gathers their errors.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class DeviceValueCollectionBase<T> : System.Collections.Generic.Dictionary<IDevice, T> where T : IValueCollection, new()
    {
        /// <summary>
        /// Carries the caller's original options, the remaining write queue and the device through
        /// one chained write, as the Tag of the copied options.
        /// </summary>
        private class RespProxy
        {
            public ValueOptions VO;

            public System.Collections.Generic.Queue<RWValueItem> WriteQueue;

            public IDevice Device;

            public RespProxy(IDevice device, ValueOptions vo, System.Collections.Generic.Queue<RWValueItem> queue)
            {
                VO = vo;
                WriteQueue = queue;
                Device = device;
            }
        }
        public ChangedControlsCollection ChangedControls = new ChangedControlsCollection();
        /// <summary>
        /// Returns the existing collection or adds a new one, so repeated calls for one device
        /// share a single collection.
        /// </summary>
        public T CreateAddValueCollection(IDevice device)
        {
            T val;
            if (!TryGetValue(device, out val))
            {
                val = new T();
                Add(device, val);
            }
            return val;
        }
        /// <summary>
        /// Returns default(T), which is null for a class type, when the device has no collection.
        /// </summary>
        public T GetValueCollection(IDevice device)
        {
            T val;
            if (!TryGetValue(device, out val))
            {
                return default(T);
            }
            return val;
        }
        /// <summary>
        /// Declared in this class, this method hides Dictionary's non-virtual Clear. A call made
        /// through a Dictionary&lt;IDevice, T&gt; reference therefore leaves ChangedControls as it
        /// was.
        /// </summary>
        public virtual void Clear()
        {
            base.Clear();
            ChangedControls.Clear();
        }
        /// <summary>
        /// Returns true when no collection has pending items, which includes the case of no devices
        /// at all.
        /// </summary>
        public bool RWDone()
        {
            System.Collections.Generic.Dictionary<IDevice, T>.Enumerator enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                System.Collections.Generic.KeyValuePair<IDevice, T> current = enumerator.Current;
                if (current.Value.RWValueItems.Count != 0)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Merges the error messages of all collections; the HashSet drops duplicates across
        /// devices.
        /// </summary>
        public System.Collections.Generic.HashSet<string> RWDoneErrorMessages()
        {
            System.Collections.Generic.HashSet<string> hashSet = new System.Collections.Generic.HashSet<string>();
            System.Collections.Generic.Dictionary<IDevice, T>.Enumerator enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                System.Collections.Generic.KeyValuePair<IDevice, T> current = enumerator.Current;
                var enumerator2 = current.Value.RWValueItemsErrorMessages.GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    string current2 = enumerator2.Current;
                    hashSet.Add(current2);
                }
            }
            return hashSet;
        }
        /// <summary>
        /// Clears each collection's earlier errors, then sends its items. Pending items stay in
        /// RWValueItems until their replies reach ProcessValue, which is what RWDone waits for.
        /// </summary>
        public void SendDeviceValues(bool sequence = false)
        {
            System.Collections.Generic.Dictionary<IDevice, T>.Enumerator enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                System.Collections.Generic.KeyValuePair<IDevice, T> current = enumerator.Current;
                current.Value.RWValueItemsErrorMessages.Clear();
                var enumerator2 = current.Value.RWValueItems.GetEnumerator();
                // Groups items by Priority. SortedList keys ascend, so priority 0 items are sent
                // before priority 2 items, and items of equal priority keep the dictionary's
                // enumeration order.
                var sortedList = new System.Collections.Generic.SortedList<int, System.Collections.Generic.List<RWValueItem>>();
                while (enumerator2.MoveNext())
                {
                    System.Collections.Generic.KeyValuePair<ValueOptions, RWValueItem> current2 = enumerator2.Current;
                    System.Collections.Generic.List<RWValueItem> list = null;
                    if (!sortedList.TryGetValue(current2.Value.Priority, out list))
                    {
                        list = new System.Collections.Generic.List<RWValueItem>();
                        sortedList.Add(current2.Value.Priority, list);
                    }
                    list.Add(current2.Value);
                }
                var queue = new System.Collections.Generic.Queue<RWValueItem>();
                System.Collections.Generic.IList<int> keys = sortedList.Keys;
                for (int i = 0; i < keys.Count; i++)
                {
                    System.Collections.Generic.IList<System.Collections.Generic.List<RWValueItem>> values = sortedList.Values;
                    System.Collections.Generic.List<RWValueItem>.Enumerator enumerator3 = values[i].GetEnumerator();
                    while (enumerator3.MoveNext())
                    {
                        RWValueItem current3 = enumerator3.Current;
                        // The lowest opcode bit selects the direction: an even opcode such as 4 is
                        // read, and an odd one such as 5 is written.
                        if (((uint)current3.OpCode & 1) == 0)
                        {
                            current.Key.ReadDeviceValue(current3.OpCode, current3.NumDescr, current3.Payload, current3.RcppDataType, current3.ValueOptions);
                        }
                        else if (sequence && current3.ValueOptions.Callback != null)
                        {
                            queue.Enqueue(current3);
                        }
                        else
                        {
                            current.Key.WriteDeviceValue(current3.OpCode, current3.NumDescr, current3.Payload, current3.ValueOptions);
                        }
                    }
                }
                // Queued writes start only after every immediate read and write for this device
                // has been issued.
                SeqWrite(queue, current.Key);
            }
        }
        /// <summary>
        /// Sends one queued write using a copy of its options with the callback and tag replaced,
        /// so the original options keep their own callback for WriteDone to call.
        /// </summary>
        private void SeqWrite(System.Collections.Generic.Queue<RWValueItem> writeQueue, IDevice device)
        {
            if (writeQueue.Count <= 0)
            {
                return;
            }
            RWValueItem rWValueItem = writeQueue.Dequeue();
            var rs = new RespProxy(device, rWValueItem.ValueOptions, writeQueue);
            var valueOptions = new ValueOptions(rWValueItem.ValueOptions);
            valueOptions.Callback = WriteDone;
            valueOptions.Tag = rs;
            device.WriteDeviceValue(rWValueItem.OpCode, rWValueItem.NumDescr, rWValueItem.Payload, valueOptions);
        }
        /// <summary>
        /// Passes the reply to the item's original callback, with the device taken from the reply,
        /// then sends the next queued write. The chain stops when the tag is not a RespProxy or the
        /// original options have no callback.
        /// </summary>
        private void WriteDone(string id, object val, ValueOptions vo)
        {
            if (!(vo.Tag is RespProxy rs) || rs.VO == null || rs.VO.Callback == null)
            {
                return;
            }
            rs.VO.Device = vo.Device;
            rs.VO.Callback(id, val, rs.VO);
            SeqWrite(rs.WriteQueue, rs.Device);
        }
        /// <summary>
        /// Returns false when vo is null or for a device with no collection.
        /// </summary>
        public bool ProcessValue(string id, object val, ValueOptions vo = null, bool error = false)
        {
            T collection;
            if (vo == null || !TryGetValue(vo.Device, out collection))
            {
                return false;
            }
            // The collection's own return value is ignored, so true means only that a collection
            // exists for the device.
            collection.ProcessValue(id, val, vo, error);
            return true;
        }
    }
}
