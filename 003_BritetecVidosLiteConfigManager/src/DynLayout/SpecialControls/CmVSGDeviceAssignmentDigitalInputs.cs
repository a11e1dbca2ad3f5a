/*
 * Builds the digital-input variant of the VSG device assignment control. InitGUI leaves the left
 * tree empty and fills the right tree with one node for each input number from 1 to 255, reusing
 * nodes for inputs that VSG devices already have and creating placeholders for the rest. It then
 * starts loading values. LoadInitialValuesDone either parses a cached DeviceIO/GetDigitalInputs
 * reply or requests one asynchronously, and RequestAsyncResponse handles that reply. Both paths
 * end by adding the device to the left tree.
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

public class CmVSGDeviceAssignmentDigitalInputs : CmVSGDeviceAssignment
{
    /// <summary>
    /// Shared by every instance and created on the first GetClassInfo call.
    /// </summary>
    protected static ClassInfo m_classInfo;

    public override ClassInfo ClassInfo
    {
        get { return GetClassInfo(); }
    }

    public static IDynControl CreateDynControl(Attributes a)
    {
        return new CmVSGDeviceAssignmentDigitalInputs();
    }

    public static IDynControl CreateDynControlParams()
    {
        return new CmVSGDeviceAssignmentDigitalInputs();
    }

    /// <summary>
    /// Both the desktop and the web factory point to the same CreateDynControl, so either host
    /// creates this same control type.
    /// </summary>
    public static ClassInfo GetClassInfo()
    {
        if (m_classInfo == null)
        {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("CmVSGDeviceAssignmentDigitalInputs");
            m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
            m_classInfo.createControl = CreateDynControl;
            m_classInfo.createWebControl = CreateDynControl;
        }
        return m_classInfo;
    }

    public CmVSGDeviceAssignmentDigitalInputs()
    {
        m_mode = ModeEn.DigitalInputs;
    }

    protected override void InitGUI()
    {
        base.InitGUI();
        // If the base setup produced no tree control, nothing is built and no values are loaded.
        if (m_doubleTreeControl == null)
        {
            return;
        }

        m_doubleTreeControl.Editor.TreeControlLeft.AddNodes(new List<CNode>(), true);
        // Keyed by input ID, so the first device to claim an ID owns the right-tree slot. If two
        // devices both have input 3, the second device's node is still recorded in its own
        // TreeNodeData, but it never appears in the right tree.
        SortedList<int, CNode> inputs = new SortedList<int, CNode>();
        foreach (KeyValuePair<int, VADevice> i in m_vaDevices)
        {
            if (i.Value.VSGDevice.Inputs.Count <= 0)
            {
                continue;
            }

            foreach (VSGInput input in i.Value.VSGDevice.Inputs.Values)
            {
                TreeNodeData tnd = new TreeNodeData(CreateTreeItemGuid(), i.Value);
                tnd.ItemID = input.ID;
                tnd.ItemToken = input.InputToken;
                i.Value.TreeNodeData.Add(tnd);
                CNode cNode = CreateNodeRight(tnd);
                if (!inputs.ContainsKey(tnd.ItemID))
                {
                    inputs.Add(tnd.ItemID, cNode);
                }
            }
        }

        List<CNode> nodesRight = new List<CNode>();
        // Every number from 1 to 255 gets exactly one right-tree node, with a null device for
        // unused numbers. Input IDs outside that range, such as 0 or 300, are never shown.
        for (int i = 1; i <= 255; i++)
        {
            CNode cNode = null;
            if (inputs.TryGetValue(i, out cNode))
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
        // The trees must be filled before values load, because loading adds devices to the left
        // tree.
        LoadInitialValues();
        SendEventValueReceived();
    }

    protected override void LoadInitialValuesDone(VADevice vaDevice)
    {
        // A null Capabilities object makes the lifted comparison false, so the device is skipped
        // just as it is when the count is zero. A skipped device never reaches the left tree.
        if (!(vaDevice.Device.Capabilities?.DigitalInputCount > 0))
        {
            return;
        }

        XmlNode xn = vaDevice.Device.OnvifDeviceClass.GetServiceOperationNode("DeviceIO/GetDigitalInputs", false, true);
        // No cached operation node means the inputs are fetched asynchronously, and
        // RequestAsyncResponse completes the work.
        if (xn == null)
        {
            List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
            requests.Add(new DeviceValueRequest("onvif:/DeviceIO/GetDigitalInputs", new ValueOptions(this, RequestAsyncResponse, vaDevice)));
            vaDevice.Device.OnvifDeviceClass.RequestAsync(requests);
        }
        else
        {
            vaDevice.ParseOnvifInputToken(xn.ChildNodes);
            AddDeviceToLeftTree(vaDevice);
        }
    }

    protected override void RequestAsyncResponse(string id, object value, ValueOptions vo)
    {
        // While frozen, responses are dropped, so the device is not added to the left tree.
        if (m_freeze)
        {
            return;
        }

        VADevice vaDevice = vo.Tag as VADevice;
        if (vaDevice == null)
        {
            return;
        }

        XmlNode xn = vaDevice.Device.OnvifDeviceClass.GetServiceOperationNode("DeviceIO/GetDigitalInputs", false, true);
        // Tokens are parsed only when the cached node now exists and the reply is for this
        // operation. The device is added to the left tree either way.
        if (xn != null && id == "onvif:/DeviceIO/GetDigitalInputs")
        {
            vaDevice.ParseOnvifInputToken(xn.ChildNodes);
        }

        AddDeviceToLeftTree(vaDevice);
    }
}
