using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// The storage accounts page: the tags of an account in CONF_ACCOUNT_SETTINGS2
    /// (ConfAccountSettings2), named as the page's controls are, and the default account names.
    /// </summary>
    public class StorageAccounts
    {
        /// <summary>
        /// Tag ids 1 to 15 are the device's account fields; the others name page controls that
        /// hold no device value.
        /// </summary>
        public enum TagID : ushort
        {
            Type = 1,
            AccountName = 2,
            UserName = 3,
            Password = 4,
            Path = 5,
            URL = 6,
            /// <summary>Flags word; bit 24 is the encrypted transfer flag.</summary>
            Encryption = 7,
            AccessKey = 8,
            AccessKeySecret = 9,
            Region = 10,
            StreamName = 11,
            BucketName = 12,
            MaxBitrate = 13,
            CameraID = 14,
            FileDuration = 15,
            Check = 0x100,
            Authentication = 0x101
        }

        /// <summary>The name of an account slot (1 to 4) that has no stored name.</summary>
        public static string GetAccountName(int index)
        {
            return string.Format(tr("Account {0}"), index);
        }

        private static string tr(string text)
        {
            return Translator.Translate("StorageAccounts", text);
        }
    }
}
