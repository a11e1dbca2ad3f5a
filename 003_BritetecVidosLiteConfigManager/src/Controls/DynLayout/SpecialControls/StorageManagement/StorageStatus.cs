using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    /// <summary>
    /// Maps the byte status codes reported for a storage device to translated, readable texts.
    /// </summary>
    public static class StorageStatus
    {
        /*
        000  0x00    NO_ERROR                                No error
        001  0x01    SPAN_ERROR_INTERNAL                      blockmanagement: internal error
        002  0x02    SPAN_ERROR_INV_SPN_IDX                  blockmanagement: invalid span index supplied
        003  0x03    SPAN_ERROR_INV_HDR_TYPE                 blockmanagement: invalid span header type (free/reserved/allocated)
        004  0x04    SPAN_ERROR_INV_ADDR_LIST                blockmanagement: invalid block address list header found on block
        005  0x05    SPAN_ERROR_NOT_MNTD                     blockmanagement: PMM managed disk is not mounted
        006  0x06    SPAN_ERROR_INV_FS                       blockmanagement: invalid file system on block
        007  0x07    SPAN_ERROR_INV_LUN_NFO                  blockmanagement: invalid LUN information found in block (filesystem id did not fit metadata used)
        008  0x08    SPAN_ERROR_BAD_HDR_CKSM                 blockmanagement: bad checksum found on LUN information header, block is probably not initialized properly
        009  0x09    SPAN_ERROR_INV_IDX                      blockmanagement: given block cannot be found in an allocated (used) span
        010  0x0A    SPAN_ERROR_RD_ONLY                      blockmanagement: block management marked medium as read only (depricated)
----------
        032  0x20    SPAN_ERROR_OLD_LUN_NFO                  blockmanagement: old LUN information was found
        011  0x0B    SPAN_ERROR_NO_REC_DAT                   blockmanagement: No recording data found
        012  0x0C    SPAN_ERROR_INV_PART_NFO                 blockmanagement: Partition found on storage medium was invalid
        014  0x0e    SPAN_ERROR_SPAN_REQUEST_FAILED          Span request failed. Means all spans are used
        049  0x31    ISCSI_ERROR_CONNECT                     iSCSI error during channel connect, check cabling and iSCSI storage's power
	    051  0x33    ISCSI_ERROR_INV_LUN                     iSCSI error getting identifier information about the lun.
	    052  0x34    ISCSI_ERROR_LOGIN                       iSCSI login failed. Socket is closed.
	    054  0x36    ISCSI_ERR_PWD                           iSCSI login failed due to password mismatch
	    055  0x37    ISCSI_ERR_PROTO                         iSCSI login failed because the initiator was denied.
	    056  0x38    ISCSI_ERR_TARG_NOT_REACH                iSCSI login failed because the iSCSI service could not communicate with the iSCSI target service.
	    058  0x3A    ISCSI_ERR_NO_MEM                        iSCSI session failed because the session memory could not be allocated.
	    059  0x3B    ISCSI_ERR_SESS_CREATE                   iSCSI session failed because the session could not be created.
	    060  0x3C    ISCSI_ERR_INV_PARAMS                    iSCSI login failed security negotiation.
	    061  0x3D    ISCSI_ERR_SESS_NOT_FOUND                iSCSI UNIT_SP attention.  More than one default session or an ISID mismatch was found during login.
	    062  0x3E    ISCSI_ERR_DISCONN                       iSCSI error during channel disconnect.  The session did not previously exist or the login failed for some reason.
	    063  0x3F    ISCSI_ERR_TIMEOUT                       iSCSI timeout error.
	    095  0x5F    ISCSI_ERR_SOCK                          iSCSI login failed because the socket could not be opened.
	    111  0x6F    ISCSI_ERR_TARG_PM                       iSCSI failed because the iSCSI target could not accept the new iSCSI login.
	    127  0x7F    ISCSI_SOCK_CLOSED                       iSCSI socket was closed unexpectedly.
	    143  0x8F    ISCSI_ERR_TCP_CONN_RST                  TCP connection has been reset.  This is likely a network issue.  Cable may have been removed or iSCSI target might have went down.
	    130  0x82    HD_PMM_ERROR_LUN_WRITE_PROTECTED        HD_PMM error code to indicate a read only lun.
        082  0x52    HD_PMM_ERROR_LUN_LOCK                   HDD is locked by another call.
        018  0x12    HDD_ERROR_TIMEOUT                       HDD timed out during open process.
	    034  0x22    HDD_ERROR_CREATE_FAILED                 Could not create the HDD's handle.
	    050  0x32    HDD_ERROR_ACCESS_DENIED                 Access denied to the HDD.
	    066  0x42    HDD_ERROR_DEVICE_PRESENT_TIMEOUT        Timeout while waiting for HDD to become active.
	    242  0xf2    HD_PMM_ERROR_COMMON                     HD_PMM error.  There was a problem with the pmm call to HD_PMM.
        013  0x0d    SPAN_ERROR_CONV_REC                     blockmanagement: Converting a recording on mounting to the right format failed
        015  0x0f    SPAN_ERROR_SPAN_REQUEST_RETENTION_TIME  Request RETENTION_TIME failed span not large enough
        016  0x10    SPAN_ERROR_REMOUNT_REFUSED              blockmanagement: should not remount, due to confusion in blockmanagement
        098  0x62    HD_PMM_ERROR_INVALID_ACCESS             Invalid access / failed to set partition size on mount
        114  0x72    HD_PMM_ERROR_LUN_MGMT_FILE_NOT_FOUND    LUN management file not found
        053  0x35    ISCSI_ERR_INV_TARG_IDX                  iSCSI login failed because the target identifier is invalid.
	    064  0x40    ISCSI_ERR_TARGET_NOT_SUPP               Current driver only supports 1 target.
	    159  0x9F    ISCSI_ERR_INTR_NOT_SUPP                 Current driver does not support the interrupt mechanism.
	    160  0xA0    ISCSI_ERR_IP_ZERO                       Invalid iSCSI IP address
	    161  0xA1    ISCSI_ERR_OUT_OF_RESOURCES              Cannot create another connections. Check LUN exhaustion on the server.
	    */

        /// <summary>
        /// Currently used or possible Storage Device errors.
        /// </summary>
        public enum Error:byte
        {
            /// <summary>
            /// Underlying type is byte, so every code must stay within 0x00 to 0xFF. Members are
            /// grouped by meaning, not by value, so check for duplicate values when adding one.
            /// </summary>
            NO_ERROR                                = 0x00,
            SPAN_ERROR_INTERNAL                     = 0x01,
            SPAN_ERROR_INV_SPN_IDX                  = 0x02,
            SPAN_ERROR_INV_HDR_TYPE                 = 0x03,
            SPAN_ERROR_INV_ADDR_LIST                = 0x04,
            SPAN_ERROR_NOT_MNTD                     = 0x05,
            SPAN_ERROR_INV_FS                       = 0x06,
            SPAN_ERROR_INV_LUN_NFO                  = 0x07,
            SPAN_ERROR_BAD_HDR_CKSM                 = 0x08,
            SPAN_ERROR_INV_IDX                      = 0x09,
            SPAN_ERROR_RD_ONLY                      = 0x0A,
            
            /// <summary>
            /// Listed with the block-management group although its value, 0x20, is above the 0x0B
            /// to 0x0E members that follow it.
            /// </summary>
            SPAN_ERROR_OLD_LUN_NFO                  = 0x20,
            SPAN_ERROR_NO_REC_DAT                   = 0x0B,
            SPAN_ERROR_INV_PART_NFO                 = 0x0C,
            SPAN_ERROR_SPAN_REQUEST_FAILED          = 0x0e,   //up to this value block managemet is ok, severe storage errors start from 49
            
            ISCSI_ERROR_CONNECT                     = 0x31,
            ISCSI_ERROR_INV_LUN                     = 0x33,
            ISCSI_ERROR_LOGIN                       = 0x34,
            ISCSI_ERR_PWD                           = 0x36,
            ISCSI_ERR_PROTO                         = 0x37,
            ISCSI_ERR_TARG_NOT_REACH                = 0x38,
            ISCSI_ERR_NO_MEM                        = 0x3A,
            ISCSI_ERR_SESS_CREATE                   = 0x3B,
            ISCSI_ERR_INV_PARAMS                    = 0x3C,
            ISCSI_ERR_SESS_NOT_FOUND                = 0x3D,
            ISCSI_ERR_DISCONN                       = 0x3E,
            ISCSI_ERR_TIMEOUT                       = 0x3F,
            ISCSI_ERR_SOCK                          = 0x5F,
            ISCSI_ERR_TARG_PM                       = 0x6F,
            ISCSI_SOCK_CLOSED                       = 0x7F,
            ISCSI_ERR_TCP_CONN_RST                  = 0x8F,

            /// <summary>
            /// HDD and HD_PMM codes share the low nibble 2 and differ in the high nibble, for
            /// example 0x12, 0x22 and 0x32.
            /// </summary>
            HDD_ERROR_TIMEOUT                       = 0x12,
            HDD_ERROR_CREATE_FAILED                 = 0x22,
            HDD_ERROR_ACCESS_DENIED                 = 0x32,
            HDD_ERROR_DEVICE_PRESENT_TIMEOUT        = 0x42,
            HD_PMM_ERROR_LUN_LOCK                   = 0x52,
            HD_PMM_ERROR_COMMON                     = 0xf2,

            SPAN_ERROR_CONV_REC                     = 0x0d,

            SPAN_ERROR_SPAN_REQUEST_RETENTION_TIME  = 0x0f,
            SPAN_ERROR_REMOUNT_REFUSED              = 0x10,

            HD_PMM_ERROR_INVALID_ACCESS             = 0x62,
            HD_PMM_ERROR_LUN_MGMT_FILE_NOT_FOUND    = 0x72,
            HD_PMM_ERROR_LUN_WRITE_PROTECTED        = 0x82,

            ISCSI_ERR_INV_TARG_IDX                  = 0x35,
            ISCSI_ERR_TARGET_NOT_SUPP               = 0x40,
            ISCSI_ERR_INTR_NOT_SUPP                 = 0x9F,
            ISCSI_ERR_IP_ZERO                       = 0xA0,
            ISCSI_ERR_OUT_OF_RESOURCES              = 0xA1
        };

        /// <summary>
        /// Returns a readable String for the given error code.
        /// </summary>
        /// <param name="t">Error code.</param>
        /// <param name="mediumAvailable">Indicates if the storage device is mounted (1) or not (0). Set to -1 if not available.</param>
        /// <returns></returns>
        public static string GetErrorString(Error t, int mediumAvailable = -1)
        {
            // Always two lowercase hex digits with a prefix: 0x3F gives "0x3f" and 0xA1 gives
            // "0xa1". Built before the switch because several texts append it.
            string hexValue = string.Format("0x{0:x2}", (byte)t);
            // Some cases append the hex code so grouped errors can still be told apart.
            // Single-meaning cases return plain text.
            switch (t)
            { 
                case Error.SPAN_ERROR_SPAN_REQUEST_RETENTION_TIME:
                    return StorageList.tr("No space on recording medium");
                case Error.SPAN_ERROR_REMOUNT_REFUSED:
                    return StorageList.tr("Block manager remount refused");
                case Error.HD_PMM_ERROR_INVALID_ACCESS:
                    return StorageList.tr("Invalid access");
                case Error.HD_PMM_ERROR_LUN_MGMT_FILE_NOT_FOUND:
                    return StorageList.tr("LUN management file not found");
                case Error.HD_PMM_ERROR_LUN_WRITE_PROTECTED:
                    return StorageList.tr("Storage medium is read-only");
                case Error.ISCSI_ERR_INV_TARG_IDX:
                    return StorageList.tr("Invalid target index");
                // Both "not supported" codes share one text and carry no hex suffix, so they
                // cannot be told apart in the output.
                case Error.ISCSI_ERR_TARGET_NOT_SUPP:
                case Error.ISCSI_ERR_INTR_NOT_SUPP:
                    return StorageList.tr("Target not supported");
                case Error.ISCSI_ERR_IP_ZERO:
                    return StorageList.tr("Invalid iSCSI storage address");
                case Error.ISCSI_ERR_OUT_OF_RESOURCES:
                    return StorageList.tr("LUN out of resources");
                case Error.SPAN_ERROR_INTERNAL:
                case Error.SPAN_ERROR_INV_SPN_IDX:
                case Error.SPAN_ERROR_INV_HDR_TYPE:
                case Error.SPAN_ERROR_INV_ADDR_LIST:
                case Error.SPAN_ERROR_NOT_MNTD:
                case Error.SPAN_ERROR_BAD_HDR_CKSM:
                case Error.SPAN_ERROR_INV_IDX:
                case Error.SPAN_ERROR_RD_ONLY:
                case Error.SPAN_ERROR_CONV_REC:
                // These block-management codes all share one text, and the hex suffix is what
                // distinguishes them.
                return(StorageList.tr("Block error")+" "+hexValue);
                
                case Error.SPAN_ERROR_NO_REC_DAT:
                case Error.SPAN_ERROR_INV_PART_NFO:
                return StorageList.tr("No recordings");

                case Error.SPAN_ERROR_SPAN_REQUEST_FAILED:
                    // Reduces to mediumAvailable == 0. Both -1 (unknown) and 1 (mounted) give "No
                    // more blocks available".
                    if (mediumAvailable != -1 && mediumAvailable == 0)
                    {
                        return StorageList.tr("Storage medium unavailable");
                    }
                    else
                    {
                        return StorageList.tr("No more blocks available");
                    }
                case Error.SPAN_ERROR_INV_FS:
                case Error.SPAN_ERROR_INV_LUN_NFO:
                case Error.SPAN_ERROR_OLD_LUN_NFO:
                    return StorageList.tr("Invalid block formatting") +" "+hexValue;
                case Error.ISCSI_ERR_PROTO:
                    return StorageList.tr("Protocol error");
                case Error.ISCSI_ERR_TIMEOUT:
                    return StorageList.tr("Timeout");
                case Error.ISCSI_ERR_NO_MEM:
                case Error.ISCSI_ERR_SESS_CREATE:
                case Error.ISCSI_ERR_INV_PARAMS:
                case Error.ISCSI_ERR_SESS_NOT_FOUND:
                case Error.ISCSI_ERR_TARG_PM:
                case Error.ISCSI_SOCK_CLOSED:
                    return StorageList.tr("iSCSI error")+" "+hexValue;
                case Error.ISCSI_ERROR_CONNECT:
                case Error.ISCSI_ERROR_LOGIN:
                case Error.ISCSI_ERR_SOCK:
                    return StorageList.tr("iSCSI login failed")+" "+hexValue;
                case Error.ISCSI_ERR_PWD:
                    return StorageList.tr("Wrong password");
                case Error.ISCSI_ERROR_INV_LUN:
                case Error.ISCSI_ERR_TARG_NOT_REACH:
                    return StorageList.tr("iSCSI invalid storage address")+" "+hexValue;
                case Error.ISCSI_ERR_DISCONN:
                case Error.ISCSI_ERR_TCP_CONN_RST:
                    return StorageList.tr("iSCSI connection down");
                case Error.HDD_ERROR_TIMEOUT:
                case Error.HDD_ERROR_CREATE_FAILED:
                case Error.HDD_ERROR_ACCESS_DENIED:
                case Error.HDD_ERROR_DEVICE_PRESENT_TIMEOUT:
                case Error.HD_PMM_ERROR_COMMON:
                    return StorageList.tr("HDD error")+" " + hexValue;
                case Error.HD_PMM_ERROR_LUN_LOCK:
                    return StorageList.tr("LUN locked");
                // NO_ERROR and any byte value not named in the enum fall through. NO_ERROR yields
                // just "0x00", and an undefined value such as 0x99 yields "0x99".
                default:
                    break;
            }
            return hexValue;
        }
    }
}
