namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    /// <summary>
    /// Subcomponent indexes; zero is reserved for the placeholder described below, so real
    /// subcomponents start at one.
    /// </summary>
    public enum BiComSubComponentEn
    {
        /*
        * The CurrentActiveSubcomp is not an actual subcomponent, it is a placeholder showing which component is currently active
        */

        CurrentActiveSubcomp = 0,

        SystemController = 1,
        SystemCBootloader = 2,

        Camera = 3,
        FPGA = 4,
        ExtCommunication = 5,
        LanguageLoader = 6,

        VCA = 7,
        VCABootloader = 8,

        CMCApp = 9,
        CMCBoot = 10,

        ActiveComponent = CurrentActiveSubcomp,
        SysCtrl = SystemController,
        SysCtrlBootLoader = SystemCBootloader,
        Cam = Camera,
        Fpga = FPGA,
        ExtComm = ExtCommunication,
        LangLoader = LanguageLoader,
        VcaApp = VCA,
        VcaBootLoader = VCABootloader,
        Cmc = CMCApp,
        CmcBoot = CMCBoot,
    }
}
