/*
 * Serializable data shapes for one telemetry record of an audit trail event. Event stores the
 * runtime id, service name and short version, and builds one Dev for each target and one Value for
 * each event item in the AuditTrailEventArgs. The parameterless constructors let a serializer
 * create empty instances and fill the properties afterwards.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
    using System;
    using System.Collections.Generic;
    using Ixdalin.StoreManagerUI;

    [Serializable]
    public class Value
    {
        public string id { get; set; }
        public string value { get; set; }
        public string pageGroup { get; set; }
        public string page { get; set; }
        public string group { get; set; }
        public string label { get; set; }

        public Value()
        {
        }

        public Value(AuditTrailEventArgs.Event source)
        {
            id = source.ID;
            // The user interface value is preferred; the raw value is used only when the UI value
            // is null, so an empty UI string still wins.
            value = source.UserInterfaceValue == null ? source.Value : source.UserInterfaceValue;
            pageGroup = source.PageGroup;
            page = source.Page;
            group = source.Group;
            label = source.Label;
        }
    }

    [Serializable]
    public class Dev
    {
        public string ctn { get; set; }
        public string type { get; set; }
        public string id { get; set; }
        public int line;

        public Dev()
        {
        }

        public Dev(IAuditTrailTarget source)
        {
            ctn = source.CTN;
            type = source.DeviceType;
            // Keeps the first 16 characters of the device ID; an ID shorter than 16 characters
            // makes Substring throw ArgumentOutOfRangeException.
            id = source.DeviceID.Substring(0, 16);
            line = source.InputNumber;
        }
    }

    [Serializable]
    public class Event
    {
        /// <summary>
        /// Both lists are created up front, so the constructor can append without null checks and
        /// an empty Event still carries empty lists.
        /// </summary>
        public List<Dev> devices { get; set; } = new List<Dev>();

        public List<Value> values { get; set; } = new List<Value>();

        public bool logged { get; set; }

        public string runtime { get; set; }

        public string service { get; set; }

        public string version { get; set; }

        public Event()
        {
        }

        public Event(string runtimeID, AuditTrailEventArgs args)
        {
            runtime = runtimeID;
            service = OpenTelemetryWrapper.SoftName();
            version = VersionInfo.ShortVersion;

            foreach (var target in args.Targets)
            {
                devices.Add(new Dev(target));
            }

            foreach (var item in args.Events)
            {
                values.Add(new Value(item));
            }
        }
    }


}
