/*
 * Edits the CHAP password of an iSCSI target whose configuration is an MSS2008Config. LoadValues
 * and SaveValues each take the first target device, cancel the previous operation, show a busy
 * status, disable the control, and run IsChapPassword or SetChapPassword on a thread-pool task.
 * Each task's continuation posts the finished task back to the UI thread through BeginInvoke into
 * AddValue, which uses IsReadOperation to tell a load from a save. Freeze(true) cancels the shared
 * token source.
 */
#nullable disable
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

using Ixdalin.StoreManagerUI;
using Resources.Devices;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility;

public class DynChapPassword : DynPasswordEdit
{
    static string tr(string text)
    {
        return Translator.Translate("DynChapPassword", text);
    }

    public static IDynControl CreateDynControlParams()
    {
        return new DynChapPassword();
    }

    private static ClassInfo m_classInfo;

    public override ClassInfo ClassInfo
    {
        get { return GetClassInfo(); }
    }

    public static ClassInfo GetClassInfo()
    {
        if (m_classInfo == null)
        {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("chappasswordedit");
            m_classInfo.createControl = a => new DynChapPassword();
            m_classInfo.createWebControl = a => new DynChapPassword();
        }
        return m_classInfo;
    }

    /// <summary>
    /// Replaced on every load and save after the old source is cancelled, so only the latest
    /// operation holds a live token.
    /// </summary>
    CancellationTokenSource m_cts = new CancellationTokenSource();
    private Task m_loadTask;
    private Task m_saveTask;

    public override void Freeze(bool on)
    {
        base.Freeze(on);
        if (on)
        {
            // Cancellation happens only when freezing, but both task references are dropped in
            // either case.
            m_cts.Cancel();
        }

        m_loadTask = null;
        m_saveTask = null;
    }

    public override void LoadValues()
    {
        SetState(ControlState.Loading);
        // Only the first target device is considered. With no targets, or a non-iSCSI device, the
        // config stays null and the device is reported unsupported.
        IDevice not_null = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
        IscsiDevice iscsi_not_null = not_null as IscsiDevice;

        IIscsiConfig iscsiConfig = null;
        if (iscsi_not_null != null)
        {
            iscsiConfig = iscsi_not_null.IscsiConfig;
        }

        if (iscsiConfig == null || !(iscsiConfig is MSS2008Config))
        {
            // On an unsupported device the control is left enabled, shows the error, and starts no
            // task.
            AlwaysDisabled = false;
            AddErrorMessage(tr("Device not supported"));
            return;
        }

        m_cts.Cancel();
        m_cts = new CancellationTokenSource();
        DControl.TextBoxPassword1.SetLeftIcon("\ue0ef", Color.Black);
        DControl.TextBoxPassword2.SetLeftIcon("\ue0ef", Color.Black);
        DControl.TextBoxPassword2.SetDisplayStatus(Design.IxdalinStyle2018.ControlStatus.Default, tr("Requesting data..."));
        AlwaysDisabled = true;
        CancellationToken token = m_cts.Token;
        // The token only stops the task if it is cancelled before the task starts. IsChapPassword
        // does not receive the token, so a call already running finishes normally.
        m_loadTask = Task.Run(() => (iscsiConfig as MSS2008Config).IsChapPassword(), token);
        // The continuation runs on success, fault or cancellation and passes the task itself as
        // the value. The null-conditional skips the UI call if DControl is gone.
        m_loadTask.ContinueWith(t => DControl?.BeginInvoke(new Action(() =>
        {
            AddValue(null, t, ValueOptions.ReadValueOptions());
        })));
    }

    public override void SaveValues()
    {
        SetState(ControlState.Saving);
        IDevice not_null = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
        IscsiDevice iscsi_not_null = not_null as IscsiDevice;

        IIscsiConfig conf = null;
        if (iscsi_not_null != null)
        {
            conf = iscsi_not_null.IscsiConfig;
        }

        if (conf == null || !(conf is MSS2008Config))
        {
            AlwaysDisabled = false;
            AddErrorMessage(tr("Device not supported"));
            return;
        }

        m_cts.Cancel();
        m_cts = new CancellationTokenSource();
        DControl.TextBoxPassword1.SetLeftIcon("\ue0ef", Color.Black);
        DControl.TextBoxPassword2.SetLeftIcon("\ue0ef", Color.Black);
        DControl.TextBoxPassword2.SetDisplayStatus(Design.IxdalinStyle2018.ControlStatus.Default, tr("Saving data..."));
        AlwaysDisabled = true;
        CancellationToken token = m_cts.Token;
        // ValueString is read inside the lambda, so the value sent is whatever the property holds
        // when the thread-pool task runs.
        m_saveTask = Task.Run(() => (conf as MSS2008Config).SetChapPassword(ValueString), token);
        // As with the load, the result is handed back to the UI thread with BeginInvoke.
        m_saveTask.ContinueWith(t => DControl?.BeginInvoke(new Action(() =>
        {
            AddValue(null, t, new ValueOptions { IsReadOperation = false });
        })));
    }

    public override void AddValue(string id, object val, ValueOptions vo = null)
    {
        // The busy icons and status text are cleared first for both loads and saves, even when the
        // task was cancelled.
        DControl.TextBoxPassword1.SetLeftIcon(null, Color.Black);
        DControl.TextBoxPassword2.SetLeftIcon(null, Color.Black);
        DControl.TextBoxPassword2.SetDisplayStatus(Design.IxdalinStyle2018.ControlStatus.Default, null);
        if (vo.IsReadOperation)
        {
            // A read task yields only a flag, not the password. True shows the fixed mask
            // "******", and false shows an empty string.
            Task<bool> task = val as Task<bool>;
            if (task.IsCanceled) return;
            if (task.Exception == null && task.Status == TaskStatus.RanToCompletion)
            {
                string value = "";
                if (task.Result)
                {
                    value = "******";
                }
                ValueString = value;
                AlwaysDisabled = false;
                SendEventValueReceived();
                return;
            }
            // A faulted task reports the message of the first inner exception after flattening. A
            // task that neither faulted nor completed falls back to a generic I/O error text.
            var msg = tr("I/O Error");
            if (task.Exception != null)
            {
                msg = task.Exception.Flatten().InnerException.Message;
            }
            AlwaysDisabled = false;
            AddErrorMessage(msg);
        }
        else
        {
            // The save path receives a plain Task with no result, so only its status and exception
            // are examined.
            Task task = val as Task;
            if (task.IsCanceled) return;
            SetStatus(Design.IxdalinStyle2018.ControlStatus.Default, null, null);
            if (task.Exception == null && task.Status == TaskStatus.RanToCompletion)
            {
                SendEventValueSaved();
                return;
            }
            var msg = tr("I/O Error");
            if (task.Exception != null)
            {
                msg = task.Exception.Flatten().InnerException.Message;
            }
            AlwaysDisabled = false;
            AddErrorMessage(msg);
        }
    }
}
