/*
 * Contract for one VCA mode control: activation and reset calls, value exchange keyed by string id
 * with ValueOptions, validation, device message and state handling, and Kill for cleanup.
 */
using System;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.RcpPlus;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public interface IViprocModeControl
    {
        //////////////// control methods

        int ID { get; }
        void Activate(bool active);
        void AlwaysDisabled(bool disabled);
        void Init();
        void Reset();
        void AddValue(string id, object val, ValueOptions vo);
        void ValueWritten(string id, ValueOptions vo);
        bool CheckValues();
        void SaveValues();
        /// <summary>
        /// Unlike CheckValues, this also hands back a message by ref, so callers must pass an
        /// assigned string.
        /// </summary>
        bool IsValidData(ref string message);

        //////////////// device signaling

        void MessageReceived(IDevice device, OpCode opcode, UInt16 num, object val);
        void VcaStateChanged(VcaConfigStates state);

        //////////////// cleanup

        void Kill();
    }
}
