/*
 * Contract for a library that runs named methods against a dynamic tab page and returns an
 * ExecuteGeneratedMethodResult, alongside a Signature and a Shutdown call.
 */
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public interface IConfigXmlLib: IReflectionAware
    {
        string Signature    { get; }
        /// <summary>
        /// Both entry points take the same arguments: parent page, method name, argument array and
        /// ExecParams.
        /// </summary>
        ExecuteGeneratedMethodResult ExecuteGeneratedMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams);
        ExecuteGeneratedMethodResult ExecuteMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams);
        void Shutdown();
    }

    public enum Methods
    {
        /// <summary>
        /// Invalid is 0, so an uninitialized Methods value is Invalid rather than OnLoad.
        /// </summary>
        Invalid = 0,
        OnLoad = 1,
        OnValuesReceived = 2,
        OnValuesReceivedCtrl = 3,
        OnReload = 4,
        OnSave = 5,
        OnValuesSaved = 6,
        OnValuesSavedCtrl = 7,
        OnGuiAction = 8,
        OnAction = 9,
        OnIndexChanged = 10,
        OnMessageReceived = 11,
        OnPostLoad = 12,
        OnPostSave = 13
    }
}
