/*
 * Builds the relay variant of the VSG device assignment control, following the same steps as the
 * digital-input version. InitGUI leaves the left tree empty and fills the right tree with one node
 * for each relay number from 1 to 255, reusing nodes for relays that VSG devices already have. For
 * each device, LoadInitialValuesDone either parses a cached Device/GetRelayOutputs reply or
 * requests one, and RequestAsyncResponse handles that reply. Both paths end by adding the device
 * to the left tree.
 */
#nullable disable
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

using Collections;
using Resources.Devices;
using RcppTools;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Utility;

public class CmVSGDeviceAssignmentRelays : CmVSGDeviceAssignment
{
    /// <summary>
    /// Lazily created by GetClassInfo and shared by all instances.
    /// </summary>
    protected static ClassInfo m_classInfo;

    public override ClassInfo ClassInfo
    {
        get { return GetClassInfo(); }
    }

    public static IDynControl CreateDynControl(Attributes a)
    {
        return new CmVSGDeviceAssignmentRelays();
    }

    public static IDynControl CreateDynControlParams()
    {
        return new CmVSGDeviceAssignmentRelays();
    }

    public static ClassInfo GetClassInfo()
    {
        if (m_classInfo == null)
        {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("CmVSGDeviceAssignmentRelays");
            m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
            m_classInfo.createControl = CreateDynControl;
            // The web factory and the desktop factory create the same control.
            m_classInfo.createWebControl = CreateDynControl;
        }
        return m_classInfo;
    }

    public CmVSGDeviceAssignmentRelays()
    {
        m_mode = ModeEn.Relays;
    }

    protected override void InitGUI()
    {
        base.InitGUI();
        // Without a tree control from the base setup, the method stops before any values are
        // loaded.
        if (m_doubleTreeControl == null)
        {
            return;
        }

        m_doubleTreeControl.Editor.TreeControlLeft.AddNodes(new List<CNode>(), true);
        // Sorted by relay ID, and the first device claiming an ID wins the right-tree slot. A
        // later duplicate stays only in that device's TreeNodeData.
        SortedList<int, CNode> relays = new SortedList<int, CNode>();
        foreach (KeyValuePair<int, VADevice> i in m_vaDevices)
        {
            if (i.Value.VSGDevice.Relays.Count <= 0)
            {
                continue;
            }

            foreach (VSGRelay relay in i.Value.VSGDevice.Relays.Values)
            {
                TreeNodeData tnd = new TreeNodeData(CreateTreeItemGuid(), i.Value);
                tnd.ItemID = relay.ID;
                tnd.ItemToken = relay.RelayToken;
                i.Value.TreeNodeData.Add(tnd);
                CNode cNode = CreateNodeRight(tnd);
                if (!relays.ContainsKey(tnd.ItemID))
                {
                    relays.Add(tnd.ItemID, cNode);
                }
            }
        }

        List<CNode> nodesRight = new List<CNode>();
        // Relay numbers 1 to 255 each get one node, and missing ones become placeholders with no
        // device. IDs outside that range are dropped from the right tree.
        for (int i = 1; i <= 255; i++)
        {
            CNode cNode = null;
            if (relays.TryGetValue(i, out cNode))
            {
                nodesRight.Add(cNode);
            }
            else
            {
                TreeNodeData tnd = new TreeNodeData(CreateTreeItemGuid(), null);
                tnd.ItemID = i;
                cNode = CreateNodeRight(tnd);
                nodesRight.Add(cNode);
            }
        }

        m_doubleTreeControl.Editor.TreeControlRight.AddNodes(nodesRight, true);
        // Loading starts only after both trees exist, since loading adds devices to the left tree.
        LoadInitialValues();
        SendEventValueReceived();
    }

    protected override void LoadInitialValuesDone(VADevice vaDevice)
    {
        // Relays are counted as digital outputs. A null Capabilities object or a zero count skips
        // the device, and a skipped device is never added to the left tree.
        if (!(vaDevice.Device.Capabilities?.DigitalOutputCount > 0))
        {
            return;
        }

        XmlNode xn = vaDevice.Device.OnvifDeviceClass.GetServiceOperationNode("Device/GetRelayOutputs", false, true);
        // No cached reply, so the relay outputs are requested and handled later in
        // RequestAsyncResponse.
        if (xn == null)
        {
            List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
            requests.Add(new DeviceValueRequest("onvif:/Device/GetRelayOutputs", new ValueOptions(this, RequestAsyncResponse, vaDevice)));
            vaDevice.Device.OnvifDeviceClass.RequestAsync(requests);
        }
        else
        {
            vaDevice.ParseOnvifRelayToken(xn.ChildNodes);
            AddDeviceToLeftTree(vaDevice);
        }
    }

    protected override void RequestAsyncResponse(string id, object value, ValueOptions vo)
    {
        // A frozen control ignores replies, so the device is left out of the left tree.
        if (m_freeze)
        {
            return;
        }

        VADevice vaDevice = vo.Tag as VADevice;
        if (vaDevice == null)
        {
            return;
        }

        XmlNode xn = vaDevice.Device.OnvifDeviceClass.GetServiceOperationNode("Device/GetRelayOutputs", false, true);
        // Unlike the digital-input variant, the reply id is not checked: any response parses the
        // cached relay node if it exists. The device is added in every case that gets this far.
        if (xn != null)
        {
            vaDevice.ParseOnvifRelayToken(xn.ChildNodes);
        }
        AddDeviceToLeftTree(vaDevice);
    }
}
