/*
 * Carries the outcome of a value-forwarder operation to event handlers: the action that ran,
 * whether it succeeded, and optionally the forwarded values keyed by ushort and a priority table,
 * both null by default.
 */
using System;
using System.Collections.Generic;


namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
  public class ValueForwarderEventArgs
  {
    public ValueForwarderAction Action;
    public bool Success;
    public System.Collections.Hashtable PriorityList;
    public System.Collections.Generic.Dictionary<ushort, ForwarderValue> Values;

    public ValueForwarderEventArgs(ValueForwarderAction action, bool success, Dictionary<ushort, ForwarderValue> values = null, System.Collections.Hashtable priorityList = null)
    {
      this.Action = action;
      this.Success = success;
      this.Values = values;
      PriorityList = priorityList;
    }
  }
}
