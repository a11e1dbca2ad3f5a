/*
 * Lists privilege bits, each a single power of two, so several can be OR'ed into one mask;
 * vidosSecurityLogon equals smSecurityLogon and vidosMakeScreenshot equals smMakeScreenshot, so a
 * mask cannot tell those pairs apart.
 */
namespace Britetec;

public enum Privileges
{
    vidosUseVIDOSpermissions = 0x00000001,
    vidosCloseApplication = 0x00000002,
    vidosCloseFullScreen = 0x00000004,
    vidosConfiguration = 0x00000008,
    vidosModifyPreset = 0x00000010,
    vidosRecordingMenu = 0x00000020,
    vidosConnectMenu = 0x00000040,
    vidosSecurityLogon = 0x00400000,
    vidosMakeScreenshot = 0x00008000,
    smViewLiveVideo = 0x00010000,
    smPlaybackRecordings = 0x00020000,
    smDeleteRecordings = 0x00040000,
    smProtectRecordings = 0x00080000,
    smUnprotectRecordings = 0x00100000,
    smExportRecordings = 0x00200000,
    smSecurityLogon = 0x00400000,
    smStartBackup = 0x00800000,
    smDeleteBackup = 0x01000000,
    smMakeScreenshot = 0x00008000
}
