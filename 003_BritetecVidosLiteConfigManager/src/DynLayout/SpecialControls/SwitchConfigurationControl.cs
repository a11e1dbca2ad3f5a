/*
 * Presents one settings page that reads switch settings from a set of selected devices, shows them
 * in shared controls, and writes edited values back. LoadValues starts with a batch of
 * single-value reads. SetValue and RWError count the replies, and CheckReceiveStatus checks them.
 * Once every reply is in, that check locks the page if the devices do not qualify; otherwise it
 * fixes the port counts and starts one value-forwarder task per device, and InitGUI fills the
 * controls when the last task finishes. SaveValues counts each write in ValuesToSave, ValueWritten
 * and RWError count completions, and CheckSaveStatus reports success or a read/write error. The
 * two nested group boxes edit the per-port settings of the selected link aggregation mode and take
 * part in the same save counting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Britetec;
using Britetec.RcpPlus;

using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  /// <summary>
  /// Hosted by a SwitchConfiguration, which supplies the device list, value options and state and
  /// receives the received, saved and error events; CreateControls must run after the constructor
  /// because it needs m_parent.
  /// </summary>
  public class SwitchConfigurationControl : UserControl
  {
    /// <summary>
    /// Owning dynamic control; every result path (LockControl, SendEventValueReceived,
    /// SendEventValueSaved, ReadWriteError) goes through it.
    /// </summary>
    private SwitchConfiguration m_parent = null;
    public SwitchConfiguration DynParent
    {
      get { return m_parent; }
    }

    /// <summary>
    /// Snapshot of the target devices taken in LoadValues; all later reads, GUI filling and saves
    /// iterate this list, and Reset empties it.
    /// </summary>
    private List<IDevice> m_devices = new List<IDevice>();

    /// <summary>
    /// While true, the change handlers ignore events, so values set by code during loading or Reset
    /// are not reported as user edits.
    /// </summary>
    private bool m_init = false;

    /// <summary>
    /// Set while a batch of requests is being issued, so that a reply arriving mid-batch cannot
    /// make the receive or save check finish early against a count that is still growing.
    /// </summary>
    private bool m_sendRequestRunning = false;
    /// <summary>
    /// Replies counted so far; it is not reset before the forwarder phase, which continues counting
    /// from where the direct reads ended.
    /// </summary>
    private int m_receivedCount = 0;
    /// <summary>
    /// Expected reply total; for 2 devices it is 8 after LoadValues (4 reads each) and 10 after
    /// LoadValuesPriv adds one forwarder task per device.
    /// </summary>
    private int m_valuesToReceive = 0;
    /// <summary>
    /// Completed writes, compared with m_valuesToSave by CheckSaveStatus.
    /// </summary>
    private int m_savedCount = 0;
    private int m_valuesToSave = 0;

    /// <summary>
    /// Failed reads or writes; added to the received or saved count to tell when all requests are
    /// settled despite failures.
    /// </summary>
    private int m_rwErrorCount = 0;
    /// <summary>
    /// Sticky flag raised by any forwarder callback whose values report a receive error.
    /// </summary>
    private bool m_forwarderReadError = false;

    /// <summary>
    /// Public so the nested pages can add their own writes to the same save accounting.
    /// </summary>
    public int SavedCount { get { return m_savedCount; } set { m_savedCount = value; } }
    public int ValuesToSave { get { return m_valuesToSave; } set { m_valuesToSave = value; } }
    public bool SendRequestRunning { get { return m_sendRequestRunning; } set { m_sendRequestRunning = value; } }

    /// <summary>
    /// Smallest port count reported by the devices for opcode 0x0A28; sizes the flow control row
    /// and the 0x0ABB forwarder entry.
    /// </summary>
    private int m_extEthPorts = 0;
    /// <summary>
    /// Smallest count reported for opcode 0x0A29; sizes the trunking and RSTP/LACP pages and the
    /// 0x0A76 forwarder entry.
    /// </summary>
    private int m_extEthCopperPorts = 0;

    //link aggregation
    private DynComboBox m_mode = null;

    /// <summary>
    /// The three mode pages are created lazily on first selection and then reused; only one is
    /// visible at a time.
    /// </summary>
    private StaticPortTrunking m_pageStaticPortTrunking = null;
    private LacpRstp m_pageLacp = null;
    private LacpRstp m_pageRstp = null;

    //port flow control
    private DynControlMatrix m_portFlowControlModeMatrix = null;
    //igmp
    private DynComboBox m_switchIgmpSnoopingEnable = null;
    private DynIPBox m_switchIgmpIp = null;

    /// <summary>
    /// Looks up UI text under this control's translation section.
    /// </summary>
    private static string tr(string text)
    {
      return Translator.Translate("SwitchConfigurationControl", text);
    }

    /// <summary>
    /// Builds the dynamic controls that the designer code does not; the mode and IGMP combos are
    /// aligned to the designer labels, so InitializeComponent must already have run.
    /// </summary>
    public void CreateControls()
    {
      m_mode = DynControlFactory.CreateDynControl<DynComboBox>("Mode", m_parent);
      m_mode.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      m_mode.DControl.Top = m_labelMode.Top;
      m_mode.DControl.Left = 205;
      m_mode.DControl.Width = 150;
      m_mode.DControl.Height = 20;
      m_mode.DControl.TabIndex = 1;
      m_mode.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
      // Value maps use the form value=text separated by "|"; the stored value string ("0" or "2")
      // is what SaveValues and SetMode switch on.
      m_mode.SetValueMap(tr("0=Static port trunking|2=RSTP"));
      m_mode.valueChanged += OnModeChanged;
      m_groupBoxLinkAggregation.Controls.Add(m_mode.Control);

      // Starts with only the header label cell; InitGUI adds one column per port later, once the
      // port count is known.
      m_portFlowControlModeMatrix = new DynControlMatrix();
      m_portFlowControlModeMatrix.Top = 20;
      m_portFlowControlModeMatrix.Left = 5;
      m_portFlowControlModeMatrix.Height = 50;
      m_portFlowControlModeMatrix.Width = this.Width - 20;
      m_portFlowControlModeMatrix.AutoAlignCols = false;
      m_portFlowControlModeMatrix.ShowControlLabes = false;
      m_portFlowControlModeMatrix.valueChanged += OnValueChanged;
      // Column 0, row 1 holds the row title; port cells go in columns 1..n.
      m_portFlowControlModeMatrix.Add(0, 1, "label", "labelEnableFlowControl", "");
      m_portFlowControlModeMatrix.GetControl("labelEnableFlowControl").Text = tr("Enable flow control");
      m_groupBoxPortFlowControlMode.Controls.Add(m_portFlowControlModeMatrix);

      m_switchIgmpSnoopingEnable = DynControlFactory.CreateDynControl<DynComboBox>("IgmpSnoopingEnable", m_parent);
      m_switchIgmpSnoopingEnable.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      m_switchIgmpSnoopingEnable.DControl.Top = m_labelSwitchIgmpSnoopingEnable.Top;
      m_switchIgmpSnoopingEnable.DControl.Left = 205;
      m_switchIgmpSnoopingEnable.DControl.Width = 150;
      m_switchIgmpSnoopingEnable.DControl.Height = 20;
      m_switchIgmpSnoopingEnable.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
      // "0" disables the IGMP source IP box through IgmpSnoopingEnableChanged.
      m_switchIgmpSnoopingEnable.SetValueMap(tr("0=Off|1=On"));
      m_switchIgmpSnoopingEnable.valueChanged += OnIgmpSnoopingEnableChanged;
      m_groupBoxIgmp.Controls.Add(m_switchIgmpSnoopingEnable.Control);

      m_switchIgmpIp = DynControlFactory.CreateDynControl<DynIPBox>("switchIgmpIp", m_parent);
      m_switchIgmpIp.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      m_switchIgmpIp.DControl.Top = m_labelSwitchIgmpIp.Top;
      m_switchIgmpIp.DControl.Left = 205;
      m_switchIgmpIp.DControl.Width = 150;
      // The IP box exchanges the address as a number rather than a dotted string; SaveValues and
      // InitGUI both use UInt32 values for it.
      m_switchIgmpIp.InputAddressIsDottedQuadString = false;
      m_switchIgmpIp.valueChanged += OnValueChanged;
      m_groupBoxIgmp.Controls.Add(m_switchIgmpIp.Control);
    }

    /// <summary>
    /// Translates the designer texts; m_parent is stored here but the dynamic controls are built
    /// only when CreateControls is called.
    /// </summary>
    public SwitchConfigurationControl(SwitchConfiguration parent)
    {
      InitializeComponent();

      m_groupBoxLinkAggregation.Text = tr("Link aggregation");
      m_labelMode.Text = tr("Operating mode");

      m_groupBoxIgmp.Text = tr("IGMP");
      m_labelSwitchIgmpSnoopingEnable.Text = tr("IGMP snooping");
      m_labelSwitchIgmpIp.Text = tr("IGMP source IP");

      m_parent = parent;

    }

    /// <summary>
    /// First phase of loading: resets all counters and the error state, copies the device list,
    /// then requests four single values per device; SetValue counts their replies.
    /// </summary>
    public void LoadValues()
    {
      // With no device list nothing is requested and m_init stays as it was.
      var devices = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
      if (devices == null)
      {
        return;
      }

      // Suppresses change events until InitGUI clears the flag at the end of loading.
      m_init = true;
      m_sendRequestRunning = true;
      m_receivedCount = 0;
      m_valuesToReceive = 0;
      m_rwErrorCount = 0;
      m_forwarderReadError = false;

      // Copied so later phases work on a fixed list even if the view's targets change.
      m_devices.Clear();
      foreach (var i in devices)
      {
        m_devices.Add(i);
      }

      foreach (var i in m_devices)
      {
        m_valuesToReceive++;
        // Each read adds 1 to the expected count before it is issued, so the total is never below
        // the number of outstanding requests.
        i.ReadDeviceValue((OpCode)0x0A9D0830u, 0, m_parent.GetValueOptions(null));

        m_valuesToReceive++;
        i.ReadDeviceValue((OpCode)0x0A780830u, 0, m_parent.GetValueOptions(null));

        //device port numbers
        m_valuesToReceive++;
        i.ReadDeviceValue((OpCode)0x0A280830u, 0, m_parent.GetValueOptions(null));
        m_valuesToReceive++;
        i.ReadDeviceValue((OpCode)0x0A290830u, 0, m_parent.GetValueOptions(null));
      }

      // All requests issued; from here a reply can complete the check.
      m_sendRequestRunning = false;

      // Covers replies that already arrived during the loop (their checks were held back by
      // m_sendRequestRunning) and the empty device list case, where 0 == 0 passes at once.
      CheckReceiveStatus();
    }

    // reads all values of control
    private void LoadValuesPriv()
    {
      // Second loading phase, called from CheckReceiveStatus after the port counts are set;
      // skipped when the parent is frozen.
      if (m_parent == null || m_parent.State == ControlState.Freeze)
      {
        return;
      }

      // One table is built and shared by all tasks of this round.
      Hashtable rcpValues = SetForwarderValues();

      foreach (var i in m_devices)
      {
        m_valuesToReceive++;

        // The task reports through ValueForwarderDone; it is counted before it is created so a
        // fast completion cannot reach the total too early.
        new ValueForwarderLoadTask(m_parent, i, rcpValues, ValueForwarderDone);
      }
    }

    /// <summary>
    /// Writes the edited values to every device; skipped entirely while the mode combo shows mixed
    /// values across devices, so nothing in this control is saved then.
    /// </summary>
    public void SaveValues()
    {
      // if the mode is multiple, return for this control 
      if (m_mode.MultipleValue)
      {
        return;
      }

      // Counters are zeroed before the mode page adds its writes to ValuesToSave.
      ValuesToSave = 0;
      SavedCount = 0;
      m_rwErrorCount = 0;

      // Held true over the whole batch, including the page's writes, so CheckSaveStatus cannot
      // finish until the last write is counted.
      SendRequestRunning = true;

      // Only the page for the chosen mode saves; a page that was never shown is null and
      // contributes no writes.
      string mode = m_mode.ValueString;
      switch (mode)
      {
        case "0":
          if (m_pageStaticPortTrunking != null)
          {
            m_pageStaticPortTrunking.SaveValues(m_devices);
          }
          break;
        case "1":
          if (m_pageLacp != null)
          {
            m_pageLacp.SaveValues(m_devices);
          }
          break;
        case "2":
          if (m_pageRstp != null)
          {
            m_pageRstp.SaveValues(m_devices);
          }
          break;
        default:
          break;
      }

      int writeTimeout = 10 * 1000; // ms
      uint valueUint = 0;
      // Per device, writes IGMP snooping and IGMP source IP only when a single value is shown and
      // the user changed it; flow control is written for every port whose checkbox is not mixed,
      // changed or not.
      foreach (var i in m_devices)
      {
        if (!m_switchIgmpSnoopingEnable.MultipleValue && m_switchIgmpSnoopingEnable.IsValueChanged)
        {
          try
          {
            valueUint = Convert.ToUInt32(m_switchIgmpSnoopingEnable.ValueString);
          }
          catch
          {
            // A value that does not parse skips the rest of this device's writes, including its
            // flow control and IGMP IP writes.
            continue;
          }
          ValuesToSave++;

          ValueOptions vo = DynParent.GetValueOptions(null);
          vo.WriteTimeout = writeTimeout;
          i.WriteDeviceValue((OpCode)0x0A9A0831u, 0, valueUint, vo);
        }

        // Ports are indexed from 1, matching the checkbox names created in InitGUI and the index
        // given to WriteDeviceValue.
        for (int j = 1; j <= m_extEthPorts; j++)
        {
          // The checkbox value string is converted to a bool and written as 0 or 1.
          IDynControl idc = m_portFlowControlModeMatrix.GetIDynControl("checkboxEnableFlowControl" + j.ToString());
          if (!idc.MultipleValue)
          {
            byte myByte = 0;
            if (Convert.ToBoolean(idc.ValueString))
            {
              myByte = 1;
            }
            ValuesToSave++;

            ValueOptions vo = DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            i.WriteDeviceValue((OpCode)0x0ABB0131u, (ushort)j, myByte, vo);
          }
        }

        if (!m_switchIgmpIp.MultipleValue && m_switchIgmpIp.IsValueChanged)
        {
          try
          {
            valueUint = Convert.ToUInt32(m_switchIgmpIp.ValueString);
          }
          catch
          {
            continue;
          }
          ValuesToSave++;

          ValueOptions vo = DynParent.GetValueOptions(null);
          vo.WriteTimeout = writeTimeout;
          i.WriteDeviceValue((OpCode)0x0A950831u, 0, valueUint, vo);
        }
      }

      // Batch finished; the explicit check below handles writes that completed during the loop and
      // the case of zero writes, which reports saved at once.
      SendRequestRunning = false;

      CheckSaveStatus();
    }

    /// <summary>
    /// Receives replies to the direct reads; only the four ids requested in LoadValues count toward
    /// m_receivedCount, other ids are ignored.
    /// </summary>
    public void SetValue(string id, object val, ValueOptions vo)
    {
      if (m_parent == null || m_parent.State == ControlState.Freeze)
      {
        return;
      }

      if (id == "rcpp:0A9D0830n0" ||
          id == "rcpp:0A780830n0" ||
          id == "rcpp:0A280830n0" ||
          id == "rcpp:0A290830n0")
      {
        m_receivedCount++;
        CheckReceiveStatus();
      }
    }

    /// <summary>
    /// Completion of one value-forwarder task; when the last task is in, it either flags a
    /// read/write error or fills the GUI and reports the values as received.
    /// </summary>
    private void ValueForwarderDone(IDevice device, ValueForwarderEventArgs args)
    {
      if (m_parent == null || m_parent.State == ControlState.Freeze)
      {
        return;
      }

      // Any receive error in this task's values is recorded in the sticky flag before the
      // completion test.
      m_receivedCount++;
      foreach (var kvp in args.Values)
      {
        if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
        {
          m_forwarderReadError = true;
        }
      }
      // Example: 2 devices give 8 direct reads plus 2 tasks, so the tenth completion passes this
      // test.
      if (m_receivedCount == m_valuesToReceive)
      {
        bool rwError = m_forwarderReadError;
        // This loop only looks at the values carried by the current callback. Errors from earlier
        // tasks are already gathered in m_forwarderReadError.
        foreach (var i in m_devices)
        {
          if (!rwError)
          {
            foreach (var kvp in args.Values)
            {
              if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
              {
                rwError = true;
              }
            }
          }
        }

        // On error the GUI is left unfilled and the parent's error flag is set instead of the
        // received event.
        if (rwError)
        {
          m_parent.ReadWriteError = true;
          return;
        }

        // Fills all controls from the values now cached on the devices and clears m_init.
        InitGUI();

        m_parent.SendEventValueReceived();
      }
    }

    /// <summary>
    /// Counts a completed write from this control or either page and rechecks the save total.
    /// </summary>
    public void ValueWritten(string id, ValueOptions vo)
    {
      if (m_parent == null || m_parent.State == ControlState.Freeze)
      {
        return;
      }

      m_savedCount++;

      CheckSaveStatus();
    }

    /// <summary>
    /// A failed request counts as settled; the value options tell whether it belongs to the read or
    /// the save accounting.
    /// </summary>
    public void RWError(string id, ValueOptions vo)
    {
      if (m_parent == null || m_parent.State == ControlState.Freeze)
      {
        return;
      }

      m_rwErrorCount++;

      if (vo.IsReadOperation)
      {
        CheckReceiveStatus();
      }
      else
      {
        CheckSaveStatus();
      }
    }

    /// <summary>
    /// Returns every control to its empty state; m_init is raised so the controls' resets do not
    /// mark the parent as changed.
    /// </summary>
    public void Reset()
    {
      m_init = true;

      m_devices.Clear();

      m_rwErrorCount = 0;

      m_mode.Reset();

      if (m_pageStaticPortTrunking != null)
      {
        m_pageStaticPortTrunking.Reset();
      }
      if (m_pageLacp != null)
      {
        m_pageLacp.Reset();
      }
      if (m_pageRstp != null)
      {
        m_pageRstp.Reset();
      }

      // Only checkbox cells are cleared; labels and the port columns stay in place.
      m_portFlowControlModeMatrix.Clear("checkbox");

      m_switchIgmpSnoopingEnable.Reset();
      m_switchIgmpIp.Reset();

      m_init = false;
    }

    /// <summary>
    /// Completes the first loading phase once all direct replies are in; it validates each device,
    /// derives the port counts and starts the forwarder phase.
    /// </summary>
    public void CheckReceiveStatus()
    {
      // Example: 2 devices, 8 expected, 8 received and no request being sent passes; with 7
      // received and 1 error the else branch flags a read/write error instead.
      if (!m_sendRequestRunning && (m_receivedCount == m_valuesToReceive))
      {
        RcpPlusValue value = null;
        uint uintValue = 0;
        uint mode = 0;
        List<uint> extEthPortsList = new List<uint>();
        List<uint> extEthCopperPortsList = new List<uint>();
        foreach (var i in m_devices)
        {
          mode = 0;
          // A missing 0x0A9D value leaves the state at 0, which locks the control.
          value = i.GetDeviceValue((ushort)0x0A9D);
          if (value != null)
          {
            mode = value.GetUInt32(0);
          }
          // Only state 2 lets validation continue; any other state locks the page, raises the
          // received event and stops without loading further values.
          switch (mode)
          {
            case 0:
              m_parent.LockControl(tr("Switching configuration not possible."));
              m_parent.SendEventValueReceived();
              return;
            case 1:
              m_parent.LockControl(tr("Device is booting. Try later."));
              m_parent.SendEventValueReceived();
              return;
            case 2:
              m_parent.SendEventValueReceived();
              break;
            default:
              m_parent.LockControl(tr("Unknown status of device switch MAC address."));
              m_parent.SendEventValueReceived();
              return;
          }

          // A missing 0x0A78 value stays 0xFF, which fails the range test below.
          uintValue = 0xFF;
          value = i.GetDeviceValue((ushort)0x0A78);
          if (value != null)
          {
            uintValue = value.GetUInt32(0);
          }
          // A value above 3 or a device class whose ClusterID is not 1 rejects the whole
          // selection.
          if (uintValue > 3 || i.RcppDeviceClass.ClusterID != 1)
          {
            m_parent.LockControl(tr("Settings not supported for the selected devices."));
            m_parent.SendEventValueReceived();
            return;
          }

          // Devices that lack a port count value add nothing to the lists.
          value = i.GetDeviceValue((ushort)0x0A28);
          if (value != null)
          {
            extEthPortsList.Add(value.GetUInt32(0));
          }
          value = i.GetDeviceValue((ushort)0x0A29);
          if (value != null)
          {
            extEthCopperPortsList.Add(value.GetUInt32(0));
          }
        }
        // After sorting, index 0 is the smallest count, so the controls show only ports every
        // device reports; devices reporting 4 and 6 give 4. With no reports the previous value is
        // kept.
        extEthPortsList.Sort();
        if (extEthPortsList.Count > 0)
        {
          m_extEthPorts = (int)extEthPortsList[0];
        }
        extEthCopperPortsList.Sort();
        if (extEthCopperPortsList.Count > 0)
        {
          m_extEthCopperPorts = (int)extEthCopperPortsList[0];
        }

        // The port counts must be set first, because SetForwarderValues sizes two entries from
        // them.
        LoadValuesPriv();
      }
      else if (!m_sendRequestRunning && (m_receivedCount + m_rwErrorCount == m_valuesToReceive))
      {
        // Every request has settled but some failed, so the load ends in an error.
        m_parent.ReadWriteError = true;
      }
    }

    /// <summary>
    /// Completes a save once all counted writes are acknowledged; equal zero counts also pass, so a
    /// save with no writes reports success.
    /// </summary>
    public void CheckSaveStatus()
    {
      if ((m_savedCount == m_valuesToSave) && !m_sendRequestRunning)
      {
        m_parent.SendEventValueSaved();
      }
      else if (m_savedCount + m_rwErrorCount == m_valuesToSave && !m_sendRequestRunning)
      {
        // All writes settled with at least one failure.
        m_parent.ReadWriteError = true;
      }
    }

    /// <summary>
    /// Builds the value set that each forwarder task reads, keyed by tag code; Hashtable.Add throws
    /// if two entries share a key.
    /// </summary>
    private Hashtable SetForwarderValues()
    {
      Hashtable rcpValues = new Hashtable();
      // The single-value entries all use 0 and 1 as the second and third arguments and 5000 as the
      // fourth.
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A6B0130u),
          new ForwarderValue((OpCode)0x0A6B0130u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A720130u),
          new ForwarderValue((OpCode)0x0A720130u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A6E0830u),
          new ForwarderValue((OpCode)0x0A6E0830u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A6F0130u),
          new ForwarderValue((OpCode)0x0A6F0130u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A700130u),
          new ForwarderValue((OpCode)0x0A700130u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A710130u),
          new ForwarderValue((OpCode)0x0A710130u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A740130u),
          new ForwarderValue((OpCode)0x0A740130u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A750130u),
          new ForwarderValue((OpCode)0x0A750130u, 0, 1, 5000, 0));
      // Unlike the single-value entries, this one uses 1 and the copper port count, matching how
      // SetValues reads 0x0A76 with indexes 1..n.
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A760830u),
          new ForwarderValue((OpCode)0x0A760830u, 1, (uint)m_extEthCopperPorts, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A9A0830u),
          new ForwarderValue((OpCode)0x0A9A0830u, 0, 1, 5000, 0));
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0A950830u),
          new ForwarderValue((OpCode)0x0A950830u, 0, 1, 5000, 0));
      // Uses 1 and the Ethernet port count, matching the 1-based per-port reads of 0x0ABB in
      // InitGUI.
      rcpValues.Add(RcpPlusValue.GetRcppTagCode((OpCode)0x0ABB0130u),
          new ForwarderValue((OpCode)0x0ABB0130u, 1, (uint)m_extEthPorts, 5000, 0));

      return rcpValues;
    }

    /// <summary>
    /// Fills the controls from the device cache after the forwarder phase; each control is told how
    /// many devices will feed it so it can show a mixed state when their values differ.
    /// </summary>
    public void InitGUI()
    {
      RcpPlusValue value = null;

      Int32ValueContainer modeVC = new Int32ValueContainer();

      m_switchIgmpSnoopingEnable.RequestCount = m_devices.Count;
      m_switchIgmpIp.RequestCount = m_devices.Count;

      // A count of 1 means only the header label exists, so the port columns are built on the
      // first fill only and keep the port count of that first load.
      if (m_portFlowControlModeMatrix.ControlCount == 1)
      {
        // One title column of 185 pixels plus 70 pixels per port; 4 ports give widths 185, 70, 70,
        // 70, 70.
        int[] portFlowControlModeMatrixColWidth = new int[m_extEthPorts + 1];
        portFlowControlModeMatrixColWidth[0] = 185;
        for (int i = 1; i <= m_extEthPorts; i++)
        {
          portFlowControlModeMatrixColWidth[i] = 70;
          m_portFlowControlModeMatrix.Add(i, 0, "label", "eth" + i.ToString(), "");
          m_portFlowControlModeMatrix.GetControl("eth" + i.ToString()).Text = tr("ETH") + " " + i.ToString();
          m_portFlowControlModeMatrix.Add(i, 1, "checkbox", "checkboxEnableFlowControl" + i.ToString(), "");
        }
        m_portFlowControlModeMatrix.ColWidth = portFlowControlModeMatrixColWidth;
        m_portFlowControlModeMatrix.AlignWidgets();
      }
      m_portFlowControlModeMatrix.SetControlsValuesCount(m_devices.Count);


      // The values are nested: a device missing 0x0A6B or 0x0A74 adds nothing for flow control or
      // IGMP, and a missing 0x0ABB or 0x0A9A skips the values nested beneath it.
      foreach (var i in m_devices)
      {
        value = i.GetDeviceValue((ushort)0x0A6B);
        if (value != null)
        {
          byte trunkState = value.GetByte(0);
          value = i.GetDeviceValue((ushort)0x0A74);
          if (value != null)
          {
            byte rstpPortsState = value.GetByte(0);
            // A port whose trunk bit is set gives mode 0, otherwise its RSTP bit gives mode 2; a
            // later port overwrites an earlier one in the container.
            for (int j = 0; j < m_extEthCopperPorts; j++)
            {
              if (ByteTools.BitSet(j, trunkState))
              {
                modeVC.Value = 0;
              }
              else if (ByteTools.BitSet(j, rstpPortsState))
              {
                modeVC.Value = 2;
              }
            }

            value = i.GetDeviceValue((ushort)0x0ABB);
            if (value != null)
            {
              for (int j = 1; j <= m_extEthPorts; j++)
              {
                bool enable = false;
                // Any nonzero byte at the port's index counts as enabled.
                if (value.GetByte((ushort)j) > 0)
                {
                  enable = true;
                }
                m_portFlowControlModeMatrix.GetIDynControl("checkboxEnableFlowControl" + j.ToString()).AddValue(null, enable);
              }

              value = i.GetDeviceValue((ushort)0x0A9A);
              if (value != null)
              {
                m_switchIgmpSnoopingEnable.AddValue(null, value.GetUInt32(0));
                value = i.GetDeviceValue((ushort)0x0A95);
                if (value != null)
                {
                  m_switchIgmpIp.AddValue(null, value.GetUInt32(0));
                }
              }
            }
          }
        }
      }

      // If the container reports multiple values the combo shows the mixed state, and SaveValues
      // will then skip this control.
      if (modeVC.MultipleValue)
      {
        m_mode.MultipleValue = true;
      }
      else
      {
        m_mode.ValueString = modeVC.Value.ToString();
      }

      // Shows the matching page and applies the IGMP dependency now, since their change handlers
      // returned early while m_init was set.
      SetMode();
      IgmpSnoopingEnableChanged();

      m_init = false;
    }

    /// <summary>
    /// Hides all existing pages, then shows and refreshes the page for the current mode.
    /// </summary>
    private void SetMode()
    {
      // -1 matches no case, so a mixed or unparsable mode leaves every page hidden.
      int mode = -1;

      if (!m_mode.MultipleValue)
      {
        try
        {
          mode = Convert.ToInt32(m_mode.ValueString);
        }
        catch { }
      }

      if (m_pageStaticPortTrunking != null)
      {
        m_pageStaticPortTrunking.Visible = false;
      }
      if (m_pageLacp != null)
      {
        m_pageLacp.Visible = false;
      }
      if (m_pageRstp != null)
      {
        m_pageRstp.Visible = false;
      }

      switch (mode)
      {
        case 0:
          InitStaticPortTrunking();
          break;
        case 1:
          InitLacp();
          break;
        case 2:
          InitRstp();
          break;
        default:
          break;
      }
    }

    #region switch_mode_page

    /// <summary>
    /// Creates the trunking page on first use with the copper port count known at that moment, then
    /// reloads it from the current devices.
    /// </summary>
    private void InitStaticPortTrunking()
    {
      if (m_pageStaticPortTrunking == null)
      {
        m_pageStaticPortTrunking = new StaticPortTrunking(this, m_extEthCopperPorts, 440);
        m_pageStaticPortTrunking.Text = tr("Static port trunking");
        m_pageStaticPortTrunking.Top = m_labelMode.Bottom + 15;
        m_pageStaticPortTrunking.Left = 5;
        m_pageStaticPortTrunking.Height = 80;
        m_pageStaticPortTrunking.valueChanged += OnValueChanged;
        m_groupBoxLinkAggregation.Controls.Add(m_pageStaticPortTrunking);
      }
      m_pageStaticPortTrunking.SetValues(m_devices);
      m_pageStaticPortTrunking.Visible = true;
    }

    /// <summary>
    /// The same LacpRstp type serves LACP and RSTP; the last constructor argument selects the LACP
    /// layout.
    /// </summary>
    private void InitLacp()
    {
      if (m_pageLacp == null)
      {
        // Created at a width of 470 and a height of 330 to fit the parameter combos plus the port
        // matrix.
        m_pageLacp = new LacpRstp(this, m_extEthCopperPorts, 470, true);
        m_pageLacp.Text = tr("LACP");
        m_pageLacp.Top = m_labelMode.Bottom + 15;
        m_pageLacp.Left = 5;
        m_pageLacp.Height = 330;
        m_pageLacp.valueChanged += OnValueChanged;
        m_groupBoxLinkAggregation.Controls.Add(m_pageLacp);
      }
      m_pageLacp.SetValues(m_devices);
      m_pageLacp.Visible = true;
    }

    private void InitRstp()
    {
      if (m_pageRstp == null)
      {
        m_pageRstp = new LacpRstp(this, m_extEthCopperPorts, 470, false);
        m_pageRstp.Text = tr("RSTP");
        m_pageRstp.Top = m_labelMode.Bottom + 15;
        m_pageRstp.Left = 5;
        m_pageRstp.Height = 330;
        m_pageRstp.valueChanged += OnValueChanged;
        m_groupBoxLinkAggregation.Controls.Add(m_pageRstp);
      }
      m_pageRstp.SetValues(m_devices);
      m_pageRstp.Visible = true;
    }

    #endregion switch_mode_page

    #region igmp_page

    /// <summary>
    /// The source IP box is disabled when snooping is off or mixed across devices.
    /// </summary>
    private void IgmpSnoopingEnableChanged()
    {
      if (m_switchIgmpSnoopingEnable.MultipleValue ||
          m_switchIgmpSnoopingEnable.ValueString == "0")
      {
        m_switchIgmpIp.AlwaysDisabled = true;
      }
      else
      {
        m_switchIgmpIp.AlwaysDisabled = false;
      }
    }

    #endregion igmp_page

    #region controls_actions

    /// <summary>
    /// A user mode change switches pages; changes made while loading are ignored.
    /// </summary>
    private void OnModeChanged(IDynControl idc)
    {
      if (m_init)
      {
        return;
      }

      SetMode();
    }

    /// <summary>
    /// Marks the parent changed, then updates whether the IP box is enabled.
    /// </summary>
    private void OnIgmpSnoopingEnableChanged(IDynControl idc)
    {
      if (m_init)
      {
        return;
      }

      OnValueChanged();

      IgmpSnoopingEnableChanged();
    }

    private void OnValueChanged(IDynControl idc)
    {
      OnValueChanged();
    }

    /// <summary>
    /// Only the flag on the parent is set here; the actual writes happen in SaveValues.
    /// </summary>
    private void OnValueChanged()
    {
      if (m_init)
      {
        return;
      }

      m_parent.IsValueChanged = true;
    }

    #endregion controls_actions

    #region Component Designer generated code

    /// <summary>
    /// Holds designer components so Dispose can release them.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: link aggregation box at the top, flow control box below it, IGMP box at the
    /// bottom; the texts set here are replaced with translations in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_labelMode = new System.Windows.Forms.Label();
      this.m_groupBoxLinkAggregation = new System.Windows.Forms.GroupBox();
      this.m_groupBoxIgmp = new System.Windows.Forms.GroupBox();
      this.m_labelSwitchIgmpIp = new System.Windows.Forms.Label();
      this.m_labelSwitchIgmpSnoopingEnable = new System.Windows.Forms.Label();
      this.m_groupBoxPortFlowControlMode = new System.Windows.Forms.GroupBox();
      this.m_groupBoxLinkAggregation.SuspendLayout();
      this.m_groupBoxIgmp.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_labelMode
      // 
      this.m_labelMode.AutoSize = true;
      this.m_labelMode.Location = new System.Drawing.Point(13, 25);
      this.m_labelMode.Name = "m_labelMode";
      this.m_labelMode.Size = new System.Drawing.Size(83, 13);
      this.m_labelMode.TabIndex = 0;
      this.m_labelMode.Text = "Operating Mode";
      // 
      // m_groupBoxLinkAggregation
      // 
      this.m_groupBoxLinkAggregation.Controls.Add(this.m_labelMode);
      this.m_groupBoxLinkAggregation.Location = new System.Drawing.Point(3, 3);
      this.m_groupBoxLinkAggregation.Name = "m_groupBoxLinkAggregation";
      this.m_groupBoxLinkAggregation.Size = new System.Drawing.Size(479, 394);
      this.m_groupBoxLinkAggregation.TabIndex = 1;
      this.m_groupBoxLinkAggregation.TabStop = false;
      this.m_groupBoxLinkAggregation.Text = "Link Aggregation";
      // 
      // m_groupBoxIgmp
      // 
      this.m_groupBoxIgmp.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.m_groupBoxIgmp.Controls.Add(this.m_labelSwitchIgmpIp);
      this.m_groupBoxIgmp.Controls.Add(this.m_labelSwitchIgmpSnoopingEnable);
      this.m_groupBoxIgmp.Location = new System.Drawing.Point(3, 490);
      this.m_groupBoxIgmp.Name = "m_groupBoxIgmp";
      this.m_groupBoxIgmp.Size = new System.Drawing.Size(479, 88);
      this.m_groupBoxIgmp.TabIndex = 2;
      this.m_groupBoxIgmp.TabStop = false;
      this.m_groupBoxIgmp.Text = "IGMP";
      // 
      // m_labelSwitchIgmpIp
      // 
      this.m_labelSwitchIgmpIp.AutoSize = true;
      this.m_labelSwitchIgmpIp.Location = new System.Drawing.Point(13, 58);
      this.m_labelSwitchIgmpIp.Name = "m_labelSwitchIgmpIp";
      this.m_labelSwitchIgmpIp.Size = new System.Drawing.Size(82, 13);
      this.m_labelSwitchIgmpIp.TabIndex = 1;
      this.m_labelSwitchIgmpIp.Text = "IGMP source IP";
      // 
      // m_labelSwitchIgmpSnoopingEnable
      // 
      this.m_labelSwitchIgmpSnoopingEnable.AutoSize = true;
      this.m_labelSwitchIgmpSnoopingEnable.Location = new System.Drawing.Point(13, 25);
      this.m_labelSwitchIgmpSnoopingEnable.Name = "m_labelSwitchIgmpSnoopingEnable";
      this.m_labelSwitchIgmpSnoopingEnable.Size = new System.Drawing.Size(80, 13);
      this.m_labelSwitchIgmpSnoopingEnable.TabIndex = 0;
      this.m_labelSwitchIgmpSnoopingEnable.Text = "IGMP snooping";
      // 
      // m_groupBoxPortFlowControlMode
      // 
      this.m_groupBoxPortFlowControlMode.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.m_groupBoxPortFlowControlMode.Location = new System.Drawing.Point(3, 403);
      this.m_groupBoxPortFlowControlMode.Name = "m_groupBoxPortFlowControlMode";
      this.m_groupBoxPortFlowControlMode.Size = new System.Drawing.Size(479, 81);
      this.m_groupBoxPortFlowControlMode.TabIndex = 3;
      this.m_groupBoxPortFlowControlMode.TabStop = false;
      this.m_groupBoxPortFlowControlMode.Text = "Flow control";
      // 
      // SwitchConfigurationControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_groupBoxPortFlowControlMode);
      this.Controls.Add(this.m_groupBoxIgmp);
      this.Controls.Add(this.m_groupBoxLinkAggregation);
      this.Name = "SwitchConfigurationControl";
      this.Size = new System.Drawing.Size(488, 581);
      this.m_groupBoxLinkAggregation.ResumeLayout(false);
      this.m_groupBoxLinkAggregation.PerformLayout();
      this.m_groupBoxIgmp.ResumeLayout(false);
      this.m_groupBoxIgmp.PerformLayout();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Labels and group boxes the dynamic controls are placed into.
    /// </summary>
    private System.Windows.Forms.Label m_labelMode;
    private System.Windows.Forms.GroupBox m_groupBoxLinkAggregation;
    private System.Windows.Forms.GroupBox m_groupBoxIgmp;
    private System.Windows.Forms.Label m_labelSwitchIgmpIp;
    private System.Windows.Forms.Label m_labelSwitchIgmpSnoopingEnable;
    private System.Windows.Forms.GroupBox m_groupBoxPortFlowControlMode;

    #endregion

    /// <summary>
    /// Group box with one trunking checkbox per copper port; port j maps to bit j-1 of the byte
    /// read from 0x0A6B.
    /// </summary>
    public class StaticPortTrunking : GroupBox
    {
      private int m_extEthCopperPorts = 0;
      private SwitchConfigurationControl m_parent = null;

      public delegate void ValueChangedDelegate();
      public event ValueChangedDelegate valueChanged;
      private bool m_init = true;

      DynControlMatrix m_controlMatrix = null;

      /// <summary>
      /// The matrix is built in the constructor, so the port count fixed at creation cannot change
      /// for this instance.
      /// </summary>
      public StaticPortTrunking(SwitchConfigurationControl parent, int extEthCopperPorts, int width)
      {
        m_parent = parent;
        m_extEthCopperPorts = extEthCopperPorts;
        this.Width = width;

        m_init = true;

        // m_init stays true while building so events raised by adding cells are not forwarded.
        m_controlMatrix = new DynControlMatrix();
        m_controlMatrix.Top = 20;
        m_controlMatrix.Left = 5;
        m_controlMatrix.Height = 50;
        m_controlMatrix.Width = this.Width - 20;
        m_controlMatrix.AutoAlignCols = false;
        m_controlMatrix.ShowControlLabes = false;
        m_controlMatrix.valueChanged += OnValueChanged;
        m_controlMatrix.Add(0, 1, "label", "labelTrunking", "");
        m_controlMatrix.GetControl("labelTrunking").Text = tr("Port trunking");

        int[] colWidth = new int[m_extEthCopperPorts + 1];
        colWidth[0] = 185;
        for (int i = 1; i <= m_extEthCopperPorts; i++)
        {
          colWidth[i] = 70;
          m_controlMatrix.Add(i, 0, "label", "eth" + i.ToString(), "");
          m_controlMatrix.GetControl("eth" + i.ToString()).Text = tr("ETH") + " " + i.ToString();
          m_controlMatrix.Add(i, 1, "checkbox", "checkboxTrunking" + i.ToString(), "");
        }
        m_controlMatrix.ColWidth = colWidth;
        m_controlMatrix.AlignWidgets();
        this.Controls.Add(m_controlMatrix);

        m_init = false;
      }

      /// <summary>
      /// Feeds each checkbox one value per device so it can show a mixed state; devices without
      /// 0x0A6B add no values.
      /// </summary>
      public void SetValues(IEnumerable<IDevice> devices)
      {
        m_controlMatrix.SetControlsValuesCount(devices.Count());

        RcpPlusValue value = null;

        foreach (var i in devices)
        {
          value = i.GetDeviceValue((ushort)0x0A6B);
          if (value != null)
          {
            byte staticTrunkState = value.GetByte(0);
            for (int j = 1; j <= m_extEthCopperPorts; j++)
            {
              m_controlMatrix.GetIDynControl("checkboxTrunking" + j.ToString()).AddValue(null, ByteTools.BitSet(j - 1, staticTrunkState));
            }
          }
        }
      }

      /// <summary>
      /// Read-modify-write: starts from each device's current 0x0A6B byte and changes only the bits
      /// of non-mixed checkboxes, so bits of other ports are preserved.
      /// </summary>
      public void SaveValues(IEnumerable<IDevice> devices)
      {
        int writeTimeout = 10 * 1000; // ms
        ValueOptions vo = null;
        byte[] myByte = new byte[1];
        RcpPlusValue value = null;

        foreach (var i in devices)
        {
          value = i.GetDeviceValue((ushort)0x0A6B);
          if (value != null)
          {
            // BitArray built from a byte puts that byte's lowest bit at index 0; a current value
            // of 5 with port 2 checked gives bit 1 set and a written value of 7.
            myByte[0] = value.GetByte(0);
            BitArray bitArray = new BitArray(myByte);
            for (int j = 1; j <= m_extEthCopperPorts; j++)
            {
              IDynControl idc = m_controlMatrix.GetIDynControl("checkboxTrunking" + j.ToString());
              if (!idc.MultipleValue)
              {
                bitArray.Set(j - 1, Convert.ToBoolean(idc.ValueString));
              }
            }
            // Each write adds 1 to the parent's ValuesToSave before it is issued.
            bitArray.CopyTo(myByte, 0);
            m_parent.ValuesToSave++;
            vo = m_parent.DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            i.WriteDeviceValue((OpCode)0x0A6B0131u, 0, myByte[0], vo);

            m_parent.ValuesToSave++;
            vo = m_parent.DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            // Together with the trunk byte, 0 is always written to 0x0A74, the byte that InitGUI
            // checks for mode 2.
            i.WriteDeviceValue((OpCode)0x0A740131u, 0, 0, vo);
          }
        }
      }

      /// <summary>
      /// Clears only the checkboxes; the columns remain.
      /// </summary>
      public void Reset()
      {
        m_controlMatrix.Clear("checkbox");
      }

      /// <summary>
      /// Raises valueChanged only after construction is complete.
      /// </summary>
      private void OnValueChanged(IDynControl idc)
      {
        if (m_init)
        {
          return;
        }

        if (valueChanged != null)
        {
          valueChanged();
        }
      }
    }

    /// <summary>
    /// Group box with the spanning tree parameter combos and a per-port matrix; with lacpMode true
    /// it adds an LACP key column and does not write the enable byte.
    /// </summary>
    public class LacpRstp : GroupBox
    {
      private int m_extEthCopperPorts = 0;
      private SwitchConfigurationControl m_parent = null;

      public delegate void ValueChangedDelegate();
      public event ValueChangedDelegate valueChanged;
      private bool m_init = true;

      private Label m_labelSwitchRstpVersion = null;
      private Label m_labelSwitchRstpPrio = null;
      private Label m_labelSwitchRstpHelloTime = null;
      private Label m_labelSwitchRstpMaxAge = null;
      private Label m_labelSwitchRstpFwdDelay = null;

      private DynComboBox m_comboBoxSwitchRstpVersion = null;
      private DynComboBox m_comboBoxSwitchRstpPrio = null;
      private DynComboBox m_comboBoxSwitchRstpHelloTime = null;
      private DynComboBox m_comboBoxSwitchRstpMaxAge = null;
      private DynComboBox m_comboBoxSwitchRstpFwdDelay = null;

      DynControlMatrix m_controlMatrix = null;

      /// <summary>
      /// Chooses the header text, the LACP key column, and whether the 0x0A74 enable byte is read
      /// and written.
      /// </summary>
      private bool m_lacpMode = true;

      public LacpRstp(SwitchConfigurationControl parent, int extEthCopperPorts, int width, bool lacpMode)
      {
        m_parent = parent;
        m_extEthCopperPorts = extEthCopperPorts;
        this.Width = width;
        m_lacpMode = lacpMode;

        m_init = true;

        m_labelSwitchRstpVersion = new Label();
        m_labelSwitchRstpVersion.AutoSize = true;
        m_labelSwitchRstpVersion.Location = new System.Drawing.Point(10, 25);
        m_labelSwitchRstpVersion.Name = "m_labelSwitchRstpVersion";
        m_labelSwitchRstpVersion.Size = new System.Drawing.Size(59, 13);
        m_labelSwitchRstpVersion.TabIndex = 0;
        m_labelSwitchRstpVersion.Text = tr("Version");
        this.Controls.Add(m_labelSwitchRstpVersion);

        // The combos are created against the outer control's parent, so they use the same dynamic
        // layout owner as the rest of the page.
        m_comboBoxSwitchRstpVersion = DynControlFactory.CreateDynControl<DynComboBox>("SwitchRstpVersion", m_parent.m_parent);
        m_comboBoxSwitchRstpVersion.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        m_comboBoxSwitchRstpVersion.DControl.Top = m_labelSwitchRstpVersion.Top;
        m_comboBoxSwitchRstpVersion.DControl.Left = 200;
        m_comboBoxSwitchRstpVersion.DControl.Width = 150;
        m_comboBoxSwitchRstpVersion.DControl.Height = 20;
        m_comboBoxSwitchRstpVersion.DControl.TabIndex = 1;
        m_comboBoxSwitchRstpVersion.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
        m_comboBoxSwitchRstpVersion.SetValueMap(tr("0=STP compatible|2=RSTP"));
        m_comboBoxSwitchRstpVersion.valueChanged += OnValueChanged;
        this.Controls.Add(m_comboBoxSwitchRstpVersion.Control);

        m_labelSwitchRstpPrio = new Label();
        m_labelSwitchRstpPrio.AutoSize = true;
        m_labelSwitchRstpPrio.Location = new System.Drawing.Point(10, m_labelSwitchRstpVersion.Bottom + 15);
        m_labelSwitchRstpPrio.Name = "m_labelSwitchRstpPrio";
        m_labelSwitchRstpPrio.Size = new System.Drawing.Size(59, 13);
        m_labelSwitchRstpPrio.TabIndex = 0;
        m_labelSwitchRstpPrio.Text = tr("Priority");
        this.Controls.Add(m_labelSwitchRstpPrio);

        m_comboBoxSwitchRstpPrio = DynControlFactory.CreateDynControl<DynComboBox>("SwitchRstpPrio", m_parent.m_parent);
        m_comboBoxSwitchRstpPrio.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        m_comboBoxSwitchRstpPrio.DControl.Top = m_labelSwitchRstpPrio.Top;
        m_comboBoxSwitchRstpPrio.DControl.Left = 200;
        m_comboBoxSwitchRstpPrio.DControl.Width = 150;
        m_comboBoxSwitchRstpPrio.DControl.Height = 20;
        m_comboBoxSwitchRstpPrio.DControl.TabIndex = 1;
        m_comboBoxSwitchRstpPrio.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
        // Builds "0=0|4096=4096|...|61440=61440", 16 steps of 4096.
        string valMap = "";
        for (int i = 0; i <= 61440; i = i + 4096)
        {
          if (i > 0) valMap = valMap + "|";
          valMap = valMap + i.ToString() + "=" + i.ToString();
        }
        m_comboBoxSwitchRstpPrio.SetValueMap(tr(valMap));
        m_comboBoxSwitchRstpPrio.valueChanged += OnValueChanged;
        this.Controls.Add(m_comboBoxSwitchRstpPrio.Control);

        m_labelSwitchRstpHelloTime = new Label();
        m_labelSwitchRstpHelloTime.AutoSize = true;
        m_labelSwitchRstpHelloTime.Location = new System.Drawing.Point(10, m_labelSwitchRstpPrio.Bottom + 15);
        m_labelSwitchRstpHelloTime.Name = "m_labelSwitchRstpHelloTime";
        m_labelSwitchRstpHelloTime.Size = new System.Drawing.Size(59, 13);
        m_labelSwitchRstpHelloTime.TabIndex = 0;
        m_labelSwitchRstpHelloTime.Text = tr("Hello time [s]");
        this.Controls.Add(m_labelSwitchRstpHelloTime);

        m_comboBoxSwitchRstpHelloTime = DynControlFactory.CreateDynControl<DynComboBox>("SwitchRstpHelloTime", m_parent.m_parent);
        m_comboBoxSwitchRstpHelloTime.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        m_comboBoxSwitchRstpHelloTime.DControl.Top = m_labelSwitchRstpHelloTime.Top;
        m_comboBoxSwitchRstpHelloTime.DControl.Left = 200;
        m_comboBoxSwitchRstpHelloTime.DControl.Width = 150;
        m_comboBoxSwitchRstpHelloTime.DControl.Height = 20;
        m_comboBoxSwitchRstpHelloTime.DControl.TabIndex = 1;
        m_comboBoxSwitchRstpHelloTime.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
        // Hello time choices 1 to 10.
        valMap = "";
        for (int i = 1; i <= 10; i++)
        {
          if (i > 1) valMap = valMap + "|";
          valMap = valMap + i.ToString() + "=" + i.ToString();
        }
        m_comboBoxSwitchRstpHelloTime.SetValueMap(tr(valMap));
        m_comboBoxSwitchRstpHelloTime.valueChanged += OnValueChanged;
        this.Controls.Add(m_comboBoxSwitchRstpHelloTime.Control);

        m_labelSwitchRstpMaxAge = new Label();
        m_labelSwitchRstpMaxAge.AutoSize = true;
        m_labelSwitchRstpMaxAge.Location = new System.Drawing.Point(10, m_labelSwitchRstpHelloTime.Bottom + 15);
        m_labelSwitchRstpMaxAge.Name = "m_labelSwitchRstpMaxAge";
        m_labelSwitchRstpMaxAge.Size = new System.Drawing.Size(59, 13);
        m_labelSwitchRstpMaxAge.TabIndex = 0;
        m_labelSwitchRstpMaxAge.Text = tr("Max age [s]");
        this.Controls.Add(m_labelSwitchRstpMaxAge);

        m_comboBoxSwitchRstpMaxAge = DynControlFactory.CreateDynControl<DynComboBox>("SwitchRstpMaxAge", m_parent.m_parent);
        m_comboBoxSwitchRstpMaxAge.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        m_comboBoxSwitchRstpMaxAge.DControl.Top = m_labelSwitchRstpMaxAge.Top;
        m_comboBoxSwitchRstpMaxAge.DControl.Left = 200;
        m_comboBoxSwitchRstpMaxAge.DControl.Width = 150;
        m_comboBoxSwitchRstpMaxAge.DControl.Height = 20;
        m_comboBoxSwitchRstpMaxAge.DControl.TabIndex = 1;
        m_comboBoxSwitchRstpMaxAge.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
        // Max age choices 6 to 40.
        valMap = "";
        for (int i = 6; i <= 40; i++)
        {
          if (i > 6) valMap = valMap + "|";
          valMap = valMap + i.ToString() + "=" + i.ToString();
        }
        m_comboBoxSwitchRstpMaxAge.SetValueMap(tr(valMap));
        m_comboBoxSwitchRstpMaxAge.valueChanged += OnValueChanged;
        this.Controls.Add(m_comboBoxSwitchRstpMaxAge.Control);

        m_labelSwitchRstpFwdDelay = new Label();
        m_labelSwitchRstpFwdDelay.AutoSize = true;
        m_labelSwitchRstpFwdDelay.Location = new System.Drawing.Point(10, m_labelSwitchRstpMaxAge.Bottom + 15);
        m_labelSwitchRstpFwdDelay.Name = "m_labelSwitchRstpFwdDelay";
        m_labelSwitchRstpFwdDelay.Size = new System.Drawing.Size(59, 13);
        m_labelSwitchRstpFwdDelay.TabIndex = 0;
        m_labelSwitchRstpFwdDelay.Text = tr("Forward delay [s]");
        this.Controls.Add(m_labelSwitchRstpFwdDelay);

        m_comboBoxSwitchRstpFwdDelay = DynControlFactory.CreateDynControl<DynComboBox>("SwitchRstpFwdDelay", m_parent.m_parent);
        m_comboBoxSwitchRstpFwdDelay.DControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        m_comboBoxSwitchRstpFwdDelay.DControl.Top = m_labelSwitchRstpFwdDelay.Top;
        m_comboBoxSwitchRstpFwdDelay.DControl.Left = 200;
        m_comboBoxSwitchRstpFwdDelay.DControl.Width = 150;
        m_comboBoxSwitchRstpFwdDelay.DControl.Height = 20;
        m_comboBoxSwitchRstpFwdDelay.DControl.TabIndex = 1;
        m_comboBoxSwitchRstpFwdDelay.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
        // Forward delay choices 4 to 30.
        valMap = "";
        for (int i = 4; i <= 30; i++)
        {
          if (i > 4) valMap = valMap + "|";
          valMap = valMap + i.ToString() + "=" + i.ToString();
        }
        m_comboBoxSwitchRstpFwdDelay.SetValueMap(tr(valMap));
        m_comboBoxSwitchRstpFwdDelay.valueChanged += OnValueChanged;
        this.Controls.Add(m_comboBoxSwitchRstpFwdDelay.Control);

        // Rows: 0 holds port labels, 1 enable, 2 edge, 3 path cost, and 4 the LACP key in LACP
        // mode only.
        m_controlMatrix = new DynControlMatrix();
        m_controlMatrix.Top = m_labelSwitchRstpFwdDelay.Bottom + 15;
        m_controlMatrix.Left = 5;
        m_controlMatrix.Height = 130;
        m_controlMatrix.Width = this.Width - 20;
        m_controlMatrix.AutoAlignCols = false;
        m_controlMatrix.ShowControlLabes = false;
        m_controlMatrix.valueChanged += OnValueChanged;
        m_controlMatrix.Add(0, 1, "label", "labelEnableRstp", "");
        if (m_lacpMode)
        {
          m_controlMatrix.GetControl("labelEnableRstp").Text = tr("Enable RSTP/LACP");
        }
        else
        {
          m_controlMatrix.GetControl("labelEnableRstp").Text = tr("Enable RSTP");
        }
        m_controlMatrix.Add(0, 2, "label", "labelEdgePort", "");
        m_controlMatrix.GetControl("labelEdgePort").Text = tr("Edge port");
        m_controlMatrix.Add(0, 3, "label", "labelPathcosts", "");
        m_controlMatrix.GetControl("labelPathcosts").Text = tr("Path costs");
        if (m_lacpMode)
        {
          m_controlMatrix.Add(0, 4, "label", "labelSwitchLacpKey", "");
          m_controlMatrix.GetControl("labelSwitchLacpKey").Text = tr("LACP key");
        }

        int[] colWidth = new int[m_extEthCopperPorts + 1];
        colWidth[0] = 185;
        for (int i = 1; i <= m_extEthCopperPorts; i++)
        {
          colWidth[i] = 80;
          m_controlMatrix.Add(i, 0, "label", "eth" + i.ToString(), "");
          m_controlMatrix.GetControl("eth" + i.ToString()).Text = tr("ETH") + " " + i.ToString();
          m_controlMatrix.Add(i, 1, "checkbox", "checkboxRstpPortEnable" + i.ToString(), "");
          m_controlMatrix.Add(i, 2, "checkbox", "checkboxRstpPortEdge" + i.ToString(), "");
          m_controlMatrix.Add(i, 3, "spinbox", "spinboxRstpPortPathcosts" + i.ToString(), "");
          // Path cost spin boxes are limited to 200000000 and LACP keys to 255.
          IDynControl idc = m_controlMatrix.GetIDynControl("spinboxRstpPortPathcosts" + i.ToString());
          if (idc != null)
          {
            idc.SetAttribute("maxval", "200000000");
          }
          if (m_lacpMode)
          {
            m_controlMatrix.Add(i, 4, "spinbox", "spinboxSwitchLacpKey" + i.ToString(), "");
            idc = m_controlMatrix.GetIDynControl("spinboxSwitchLacpKey" + i.ToString());
            if (idc != null)
            {
              idc.SetAttribute("maxval", "255");
            }
          }
        }
        m_controlMatrix.ColWidth = colWidth;
        m_controlMatrix.AlignWidgets();
        this.Controls.Add(m_controlMatrix);

        m_init = false;
      }

      /// <summary>
      /// Loads the combos and matrix from each device's cached values; every control expects one
      /// value per device so differing devices show as mixed.
      /// </summary>
      public void SetValues(IEnumerable<IDevice> devices)
      {
        int count = devices.Count();
        m_comboBoxSwitchRstpVersion.RequestCount = count;
        m_comboBoxSwitchRstpPrio.RequestCount = count;
        m_comboBoxSwitchRstpHelloTime.RequestCount = count;
        m_comboBoxSwitchRstpMaxAge.RequestCount = count;
        m_comboBoxSwitchRstpFwdDelay.RequestCount = count;

        // The matrix receives the same per-device count, so a device that adds no port values
        // leaves its cells short of that count.
        m_controlMatrix.SetControlsValuesCount(count);

        RcpPlusValue value = null;

        foreach (var i in devices)
        {
          value = i.GetDeviceValue((ushort)0x0A72);
          if (value != null)
          {
            m_comboBoxSwitchRstpVersion.AddValue(null, value.GetByte(0));
          }
          value = i.GetDeviceValue((ushort)0x0A6E);
          if (value != null)
          {
            // The priority is read and written back as a UInt32.
            m_comboBoxSwitchRstpPrio.AddValue(null, value.GetUInt32(0));
          }
          value = i.GetDeviceValue((ushort)0x0A6F);
          if (value != null)
          {
            m_comboBoxSwitchRstpHelloTime.AddValue(null, value.GetByte(0));
          }
          value = i.GetDeviceValue((ushort)0x0A70);
          if (value != null)
          {
            m_comboBoxSwitchRstpMaxAge.AddValue(null, value.GetByte(0));
          }
          value = i.GetDeviceValue((ushort)0x0A71);
          if (value != null)
          {
            m_comboBoxSwitchRstpFwdDelay.AddValue(null, value.GetByte(0));
          }

          byte extEthPorts = 0;
          // In LACP mode the enable byte is not read and stays 0; in RSTP mode a device without
          // 0x0A74 gets no port values at all.
          if (!m_lacpMode)
          {
            value = i.GetDeviceValue((ushort)0x0A74);
            if (value == null)
            {
              continue;
            }
            extEthPorts = value.GetByte(0);
          }

          value = i.GetDeviceValue((ushort)0x0A75);
          if (value != null)
          {
            byte extEthPortsRstp = value.GetByte(0);
            for (int j = 1; j <= m_extEthCopperPorts; j++)
            {
              // Bit j-1 of each byte belongs to port j.
              m_controlMatrix.GetIDynControl("checkboxRstpPortEnable" + j.ToString()).AddValue(null, ByteTools.BitSet(j - 1, extEthPorts));
              m_controlMatrix.GetIDynControl("checkboxRstpPortEdge" + j.ToString()).AddValue(null, ByteTools.BitSet(j - 1, extEthPortsRstp));
              // Path costs are read from 0x0A76 at the port's own index, 1..n, matching the
              // forwarder entry built with start 1.
              value = i.GetDeviceValue((ushort)0x0A76);
              if (value != null)
              {
                m_controlMatrix.GetIDynControl("spinboxRstpPortPathcosts" + j.ToString()).AddValue(null, value.GetUInt32((ushort)j));
              }
            }
          }
        }
      }

      /// <summary>
      /// Writes the changed single-value parameters, then rebuilds the enable and edge bytes from
      /// the current device bytes as StaticPortTrunking does, preserving bits of mixed checkboxes.
      /// </summary>
      public void SaveValues(IEnumerable<IDevice> devices)
      {
        int writeTimeout = 10 * 1000; // ms
        byte[] myByte = new byte[1];
        RcpPlusValue value = null;

        byte valueByte = 0;

        foreach (var i in devices)
        {
          // A parameter is written only when all devices showed one value and the user changed it.
          if (!m_comboBoxSwitchRstpVersion.MultipleValue && m_comboBoxSwitchRstpVersion.IsValueChanged)
          {
            valueByte = Convert.ToByte(m_comboBoxSwitchRstpVersion.ValueString);
            m_parent.ValuesToSave++;
            ValueOptions vo = m_parent.DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            i.WriteDeviceValue((OpCode)0x0A720131u, 0, valueByte, vo);
          }
          if (!m_comboBoxSwitchRstpPrio.MultipleValue && m_comboBoxSwitchRstpPrio.IsValueChanged)
          {
            // Priority is sent as a 32-bit value because its values reach 61440, beyond a byte.
            uint prioValue = Convert.ToUInt32(m_comboBoxSwitchRstpPrio.ValueString);
            m_parent.ValuesToSave++;
            ValueOptions vo = m_parent.DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            i.WriteDeviceValue((OpCode)0x0A6E0831u, 0, prioValue, vo);
          }
          if (!m_comboBoxSwitchRstpHelloTime.MultipleValue && m_comboBoxSwitchRstpHelloTime.IsValueChanged)
          {
            valueByte = Convert.ToByte(m_comboBoxSwitchRstpHelloTime.ValueString);
            m_parent.ValuesToSave++;
            ValueOptions vo = m_parent.DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            i.WriteDeviceValue((OpCode)0x0A6F0131u, 0, valueByte, vo);
          }
          if (!m_comboBoxSwitchRstpMaxAge.MultipleValue && m_comboBoxSwitchRstpMaxAge.IsValueChanged)
          {
            valueByte = Convert.ToByte(m_comboBoxSwitchRstpMaxAge.ValueString);
            m_parent.ValuesToSave++;
            ValueOptions vo = m_parent.DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            i.WriteDeviceValue((OpCode)0x0A700131u, 0, valueByte, vo);
          }
          if (!m_comboBoxSwitchRstpFwdDelay.MultipleValue && m_comboBoxSwitchRstpFwdDelay.IsValueChanged)
          {
            valueByte = Convert.ToByte(m_comboBoxSwitchRstpFwdDelay.ValueString);
            m_parent.ValuesToSave++;
            ValueOptions vo = m_parent.DynParent.GetValueOptions(null);
            vo.WriteTimeout = writeTimeout;
            i.WriteDeviceValue((OpCode)0x0A710131u, 0, valueByte, vo);
          }


          // Port settings need both 0x0A74 and 0x0A75 cached; otherwise none of this device's port
          // values are written.
          value = i.GetDeviceValue((ushort)0x0A74);
          if (value != null)
          {
            myByte[0] = value.GetByte(0);
            BitArray bitArrayEnablePorts = new BitArray(myByte);

            value = i.GetDeviceValue((ushort)0x0A75);
            if (value != null)
            {
              myByte[0] = value.GetByte(0);
              BitArray bitArrayEdgePorts = new BitArray(myByte);

              // Path costs are written for every non-mixed spin box whether or not they changed,
              // and without the 10 second timeout used for the other writes.
              for (int j = 1; j <= m_extEthCopperPorts; j++)
              {
                IDynControl idc = m_controlMatrix.GetIDynControl("checkboxRstpPortEnable" + j.ToString());
                if (!idc.MultipleValue)
                {
                  bitArrayEnablePorts.Set(j - 1, Convert.ToBoolean(idc.ValueString));
                }
                idc = m_controlMatrix.GetIDynControl("checkboxRstpPortEdge" + j.ToString());
                if (!idc.MultipleValue)
                {
                  bitArrayEdgePorts.Set(j - 1, Convert.ToBoolean(idc.ValueString));
                }
                idc = m_controlMatrix.GetIDynControl("spinboxRstpPortPathcosts" + j.ToString());
                if (!idc.MultipleValue)
                {
                  m_parent.ValuesToSave++;
                  i.WriteDeviceValue((OpCode)0x0A760831u, (ushort)j, Convert.ToUInt32(idc.ValueString), m_parent.DynParent.GetValueOptions(null));
                }
              }
              bitArrayEnablePorts.CopyTo(myByte, 0);
              // The enable byte is written in RSTP mode only; the edge byte below is written in
              // both modes.
              if (!m_lacpMode)
              {
                m_parent.ValuesToSave++;
                ValueOptions vo = m_parent.DynParent.GetValueOptions(null);
                vo.WriteTimeout = writeTimeout;
                i.WriteDeviceValue((OpCode)0x0A740131u, 0, myByte[0], vo);
              }

              bitArrayEdgePorts.CopyTo(myByte, 0);
              m_parent.ValuesToSave++;
              ValueOptions vo2 = m_parent.DynParent.GetValueOptions(null);
              vo2.WriteTimeout = writeTimeout;
              i.WriteDeviceValue((OpCode)0x0A750131u, 0, myByte[0], vo2);
            }
          }
        }
      }

      /// <summary>
      /// Clears the combos and the checkbox and spin box cells; labels and columns stay.
      /// </summary>
      public void Reset()
      {
        m_comboBoxSwitchRstpVersion.Reset();
        m_comboBoxSwitchRstpPrio.Reset();
        m_comboBoxSwitchRstpHelloTime.Reset();
        m_comboBoxSwitchRstpMaxAge.Reset();
        m_comboBoxSwitchRstpFwdDelay.Reset();
        m_controlMatrix.Clear("checkbox");
        m_controlMatrix.Clear("spinbox");
      }

      /// <summary>
      /// Forwards user changes to the outer control, which marks the parent changed.
      /// </summary>
      private void OnValueChanged(IDynControl idc)
      {
        if (m_init)
        {
          return;
        }

        if (valueChanged != null)
        {
          valueChanged();
        }
      }
    }
  }
}
