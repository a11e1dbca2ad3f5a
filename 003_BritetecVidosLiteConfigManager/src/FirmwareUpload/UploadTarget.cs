/*
 * Target codes are grouped by the byte just above the lowest one: 0x0 for the first block, then
 * 0x1 to 0x6 for the later families that share a name prefix. For example, 0x0113 >> 8 is 1, which
 * places it in the second group.
 */
namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    /// <summary>
    /// Firmware target as specified in the firmware file.
    /// </summary>
    /// <remarks>
    /// This is used to verify the packgae corresponds to the specific hardware we're uploading to.
    /// </remarks>

    public enum UploadTarget
    {
        /// <summary>
        /// Unknown is zero, so a default or unset UploadTarget reads as unknown.
        /// </summary>
        UPLOAD_TARGET_UNKNOWN					= 0x00000000,
        /// <summary>
        /// STACKED_FILE is 0x10 but is declared before 0x01, so declaration order does not follow
        /// numeric order, and 0x10 &gt;&gt; 8 is still group 0.
        /// </summary>
        UPLOAD_TARGET_STACKED_FILE              = 0x00000010,
        /// <summary>
        /// These are plain codes, not flags: VJ1000 (0x1) OR VIP_X (0x2) gives 0x3, which is
        /// VIP_X_V2.
        /// </summary>
        UPLOAD_TARGET_VJ1000					= 0x00000001,
        UPLOAD_TARGET_VIP_X						= 0x00000002,
        UPLOAD_TARGET_VIP_X_V2					= 0x00000003,
        UPLOAD_TARGET_VIP_X_VARIANT				= 0x00000004,
        UPLOAD_TARGET_VIP_X_NEGLIST				= 0x00000005,
        UPLOAD_TARGET_VIP_X_WITH_BW_LIST        = 0x00000006,
        UPLOAD_TARGET_FACTORY_DEFAULT           = 0x00000007,
                                                
        /// <summary>
        /// The group from 0x100 to 0x117 leaves 0x10A to 0x10F unused, and its entries from 0x113
        /// to 0x116 are declared next to their base targets rather than in numeric order.
        /// </summary>
        UPLOAD_TARGET_ARM_PLATFORM_IPBACKEND	= 0x00000100,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA	= 0x00000101,
        UPLOAD_TARGET_ARM_PLATFORM_AMBA_WITH_NEGLIST = 0x00000102,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5 = 0x00000103,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5_WITH_APP1_EXT = 0x00000105,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5_AES = 0x00000113,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2	= 0x00000104,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2_WITH_BW_LIST = 0x00000106,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2_AES = 0x00000114,
        UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2Lx = 0x00000107, 
        UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S2L_ = 0x00000108,
        UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S2LM = 0x00000109,
	    UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2Lx_AES = 0x00000115,
	    UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S3Lx = 0x00000110,
	    UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S3L_ = 0x00000111,
	    UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S3LM = 0x00000112,
	    UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S3Lx_AES = 0x00000116,
	    UPLOAD_TARGET_ARM_PLATFORM_CONVERGENT_FOR_ADDITIONAL_AOS = 0x00000117,
                                                
        UPLOAD_TARGET_TI_LINUX_PLATFORM			= 0x00000200,
        UPLOAD_TARGET_TI_LINUX_PLATFORM_V2		= 0x00000201,
        UPLOAD_TARGET_TI_LINUX_PLATFORM_V2_WITH_BW_LIST = 0x00000202,
        UPLOAD_TARGET_TI_LINUX_PLATFORM_V2_AES  = 0x00000203,
                                                                                        
        UPLOAD_TARGET_INTEL_LINUX_PLATFORM		= 0x00000300,
        UPLOAD_TARGET_INTEL_LINUX_PLATFORM_WITH_BW_LIST = 0x00000301,
        UPLOAD_TARGET_INTEL_LINUX_PLATFORM_AES  = 0x00000302,
                                                
        /// <summary>
        /// This literal has nine hex digits, as do 0x000000503 and 0x000000504, but leading zeros
        /// do not change the value, so they stay 0x400, 0x503 and 0x504.
        /// </summary>
        UPLOAD_TARGET_AMBARELLA_LINUX_PLATFORM	= 0x000000400,
        UPLOAD_TARGET_AMBARELLA_LINUX_PLATFORM_AES = 0x000000401,

        UPLOAD_TARGET_ANDROID_GOOGLE_NEXUS_PLATFORM = 0x00000500,
        UPLOAD_TARGET_ANDROID_GOOGLE_PIXEL_XL_PLATFORM = 0x00000501,
        UPLOAD_TARGET_ANDROID_CPP11Q = 0x00000502,
        UPLOAD_TARGET_ANDROID_CPP13_AVP_OPEN_BOOT = 0x000000503,
	    UPLOAD_TARGET_ANDROID_CPP13_DOME = 0x000000504,
	    UPLOAD_TARGET_ANDROID_CPP13_PIKE = 0x00000505,
	    UPLOAD_TARGET_ANDROID_CPP13_AVP_SECURE_BOOT = 0x00000506,
                                                
        /// <summary>
        /// The group from 0x600 to 0x607 is followed by LINUX_COMMON at 0x610, which leaves 0x608
        /// to 0x60F free.
        /// </summary>
        UPLOAD_TARGET_LINUX_CV2					= 0x00000600,
        UPLOAD_TARGET_LINUX_CV22				= 0x00000601,
        UPLOAD_TARGET_LINUX_S6Lm				= 0x00000602,
        UPLOAD_TARGET_LINUX_CV22_SMARC			= 0x00000603,
        UPLOAD_TARGET_LINUX_CV25				= 0x00000604,
        UPLOAD_TARGET_LINUX_CV22_COMMON			= 0x00000605,
        UPLOAD_TARGET_LINUX_CV5				    = 0x00000606,
        UPLOAD_TARGET_LINUX_CV72				= 0x00000607,
                                                
        UPLOAD_TARGET_LINUX_COMMON = 0x00000610
    }
}
