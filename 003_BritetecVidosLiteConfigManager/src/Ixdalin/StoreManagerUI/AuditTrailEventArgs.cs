/*
 * Bundles one audit trail record: the changed values and the devices or video inputs they were
 * written to. The constructors take their Events from different sources: one prepared Event, a set
 * of controls, one control with given values, or one id and value. All of them build Targets
 * through GetTargets from the same kind of IIoTarget. A Target copies the device data when it is
 * built, so the record keeps the values from the time of the write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Ixdalin.StoreManagerUI
{
    /// <summary>
    /// One audit trail entry: the changed values (Events) and the devices or video inputs they
    /// were written to (Targets). It goes to the audit log and to telemetry.
    /// </summary>
    public class AuditTrailEventArgs : EventArgs
    {
        /// <summary> One changed value. </summary>
        public class Event
        {
            public string ID { get; }
            public string PageGroup { get; }
            public string Page { get; }
            public string Group { get; }
            public string ControlType { get; }
            public string Label { get; }
            public string UserInterfaceValue { get; }
            public string Value { get; }

            public Event(string id, string pageGroup, string page, string group, string controlType, string label,
                         string userInterfaceValue, string value)
            {
                ID = id;
                PageGroup = pageGroup;
                Page = page;
                Group = group;
                ControlType = controlType;
                Label = label;
                UserInterfaceValue = userInterfaceValue;
                Value = value;
            }

            /// <summary>
            /// The record comes from the control: its absolute id, the label of its parent config
            /// node as the group, its class name as the control type, and its own label unless one
            /// is given.
            /// </summary>
            internal Event(string pageGroup, string page, IDynControl control, string guiValue, string deviceValue, string label = null)
                : this(control.Info.AbsoluteCID, pageGroup, page, control.Info.ConfigXmlNode?.Parent?.Label,
                       control.ClassInfo?.Name, label ?? control.Info.Label, guiValue, deviceValue)
            {
            }

            public override string ToString()
            {
                // The value the user saw is preferred; the raw value is used only when no user
                // interface value was recorded.
                return ID + "=" + (UserInterfaceValue ?? Value);
            }
        }

        /// <summary> A device, or one video input of it, that was written to. </summary>
        private class Target : IAuditTrailTarget
        {
            public string URL { get; }
            public int InputNumber { get; }
            public string Name { get; }
            public string DeviceID { get; }
            public string CTN { get; }
            public string DeviceType { get; }

            public Target(IDevice device, int inputNumber)
            {
                URL = device.URL.URL;
                InputNumber = inputNumber;
                Name = device.Name;
                // A missing GUID becomes sixteen '0' characters. A shorter one is padded on the
                // right, e.g. "AB12" gives "AB12000000000000", and a longer one is kept whole.
                DeviceID = (device.GUID ?? string.Empty).PadRight(16, '0');
                CTN = device.TypeStringOEM;
                DeviceType = device.Type.ToString();
            }

            public override string ToString()
            {
                // Input 0 stands for the whole device, so only a positive input number is
                // appended, e.g. "<url>/2".
                return URL + (InputNumber > 0 ? "/" + InputNumber : string.Empty);
            }
        }

        public IEnumerable<Event> Events { get; }

        public IEnumerable<IAuditTrailTarget> Targets { get; }

        public AuditTrailEventArgs(IIoTarget target, Event e)
        {
            Targets = GetTargets(target);
            Events = new[] { e };
        }

        public AuditTrailEventArgs(string pageGroup, string page, IEnumerable<IDynControl> controls, IIoTarget target)
        {
            Targets = GetTargets(target);
            // ToList reads each control's GuiValue and ValueString now, so the record keeps this
            // moment's values instead of reading them again when enumerated.
            Events = controls.Select(c => new Event(pageGroup, page, c, c.GuiValue, c.ValueString)).ToList();
        }

        public AuditTrailEventArgs(string pageGroup, string page, IDynControl control, string guiValue, string deviceValue,
                                   IIoTarget target, string label)
        {
            Targets = GetTargets(target);
            Events = new[] { new Event(pageGroup, page, control, guiValue, deviceValue, label) };
        }

        public AuditTrailEventArgs(IIoTarget target, string pageGroup, string page, string id, string value)
        {
            Targets = GetTargets(target);
            // Without a control, the id also serves as the label. Group, control type and user
            // interface value stay null.
            Events = new[] { new Event(id, pageGroup, page, null, null, id, null, value) };
        }

        /// <summary>
        /// The selected video inputs, or the selected devices when no video input is selected.
        /// </summary>
        private static List<IAuditTrailTarget> GetTargets(IIoTarget target)
        {
            var result = new List<IAuditTrailTarget>();
            // A null target gives an empty list, so Targets is never null.
            if (target == null)
                return result;
            // When any video input is selected, only video inputs become targets and the selected
            // devices are not listed on their own. Entries with a null camera or device are
            // skipped, and the camera's ID becomes the input number.
            if (target.Cameras != null && target.Cameras.Any())
                result.AddRange(target.Cameras.Where(c => c?.Device != null).Select(c => new Target(c.Device, c.ID)));
            else if (target.Devices != null)
                result.AddRange(target.Devices.Where(d => d != null).Select(d => new Target(d, 0)));
            return result;
        }
    }
}
