/*
 * Tracks one pending load of a command for an I/O target and an optional dynamic control, counting
 * outstanding responses and reporting back to the protocol manager when one ends. StartLoad sets
 * the stage and resets the count to one, EndLoad lowers the count and then calls
 * CheckReceiveStatus, and BeginInvoke runs a delegate through the parent control's Sync object
 * when there is one.
 */
using Britetec.VidosLite.ConfigManager.BiComTools.Bilinx;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using System;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComLoadData
    {
        private BilinxProtocolManager m_pm = null;
        public LoadStage Stage { get; private set; } = LoadStage.Created;
        public IDynControl Control = null;
        public string Command = null;
        public bool IsCommandSupported = true;
        public bool ReadWriteError = false;
        public IIoTarget IoTarget = null;
        public int RequestCount = 1;
        public BiComLoadData(BilinxProtocolManager pm, IIoTarget ioTarget, string command, IDynControl control, LoadStage stage)
        {
            Stage = stage;
            m_pm = pm;
            Control = control;
            Command = command;
            IoTarget = ioTarget;
        }
        public void StartLoad(LoadStage stage)
        {
            Stage = stage;
            RequestCount = 1;
        }
        public void EndLoad()
        {
            // The count is lowered before the manager is called, so CheckReceiveStatus sees the
            // updated value; with a single request it goes from 1 to 0.
            RequestCount--;
            m_pm.CheckReceiveStatus(this);
        }
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            if (Control != null)
            {
                if (Control.Info.IDynParentControl != null)
                {
                    if (Control.Info.IDynParentControl.Sync != null)
                    {
                        return Control.Info.IDynParentControl.Sync.BeginInvoke(method, args);
                    }
                }
            }
            // With no control, no parent control or no Sync object the delegate is not run and
            // null is returned, so callers must handle a null result.
            return null;
        }
    }
}
