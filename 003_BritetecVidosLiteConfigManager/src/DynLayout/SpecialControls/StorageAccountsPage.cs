using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Access to the controls of the storage accounts page
    /// </summary>
    public class StorageAccountsPage
    {
        private IDictionary<string, IDynControl> m_controls = null;
        /// <summary>
        /// Shared fallback returned for any tag that has no entry or a null entry, so callers never
        /// receive null from the accessors.
        /// </summary>
        private static IDynControl dummy = new DummyDynControl();

        /// <summary>
        /// Gets the authentication.
        /// </summary>
        /// <value>
        /// The authentication.
        /// </value>
        public IDynControl Authentication { get { return Get(StorageAccounts.TagID.Authentication.ToString()); } }

        /// <summary>
        /// Gets the check.
        /// </summary>
        /// <value>
        /// The check.
        /// </value>
        public IDynControl Check { get { return Get(StorageAccounts.TagID.Check.ToString()); } }

        /// <summary>
        /// Return the <see cref="IIxdalinControl"/> of the element with tag tagId
        /// </summary>
        /// <param name="tagId">The tag identifier.</param>
        /// <returns></returns>
        public IIxdalinControl IxdalinControl(StorageAccounts.TagID tagId){
            // Returns null when the control behind the tag is not an IIxdalinControl, including when
            // the fallback is returned.
            return this[tagId].Control as IIxdalinControl;
        }

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private IDynControl Get(string key)
        {
            IDynControl ret = null;
            // A missing key and a key mapped to null are treated alike and both yield the shared
            // fallback.
            if (!m_controls.TryGetValue(key, out ret) || ret == null)
            {
                ret = dummy;
            }
            return ret;
        }

        /// <summary>
        /// Gets the <see cref="IDynControl"/> with the specified key.
        /// </summary>
        public IDynControl this[StorageAccounts.TagID key]
        {
            get
            {
                // Lookup keys are the enum member names, so the layout dictionary must use exactly
                // those names.
                return Get(Enum.GetName(typeof(StorageAccounts.TagID), key));
            }
        }

        /// <summary>
        /// Returns the controls by their tags
        /// </summary>
        /// <returns></returns>
        public Dictionary<StorageAccounts.TagID, IDynControl> GetControlsByTags()
        {
            Dictionary<StorageAccounts.TagID, IDynControl> dict = new Dictionary<StorageAccounts.TagID, IDynControl>();

            // Enum.GetValues lists members that share a value more than once, and the ContainsKey
            // check keeps Add from throwing on them.
            foreach (StorageAccounts.TagID id in Enum.GetValues(typeof(StorageAccounts.TagID)))
            {
                if (!dict.ContainsKey(id))
                {
                    dict.Add(id, Get(Enum.GetName(typeof(StorageAccounts.TagID), id)));
                }
            }
            return dict;
        }

        /// <summary>
        /// Dictionary to get the available controls per account
        /// </summary>
        Dictionary<ConfAccountSettingsTypeEn, StorageAccounts.TagID[]> ControlsByAccount = new Dictionary<ConfAccountSettingsTypeEn, StorageAccounts.TagID[]>
        {
            { ConfAccountSettingsTypeEn.None, new StorageAccounts.TagID[] { StorageAccounts.TagID.Type, StorageAccounts.TagID.AccountName } },
            { ConfAccountSettingsTypeEn.FTP, new StorageAccounts.TagID[] { StorageAccounts.TagID.Type, StorageAccounts.TagID.AccountName, StorageAccounts.TagID.URL, StorageAccounts.TagID.UserName, StorageAccounts.TagID.Password, StorageAccounts.TagID.Check, StorageAccounts.TagID.Path, StorageAccounts.TagID.MaxBitrate, StorageAccounts.TagID.Encryption } },
            { ConfAccountSettingsTypeEn.Dropbox, new StorageAccounts.TagID[] { StorageAccounts.TagID.Type, StorageAccounts.TagID.AccountName, StorageAccounts.TagID.Authentication, StorageAccounts.TagID.Path, StorageAccounts.TagID.MaxBitrate } },
            { ConfAccountSettingsTypeEn.AmazonKinesis, new StorageAccounts.TagID[] { StorageAccounts.TagID.Type, StorageAccounts.TagID.AccountName, StorageAccounts.TagID.AccessKey, StorageAccounts.TagID.AccessKeySecret, StorageAccounts.TagID.Region, StorageAccounts.TagID.StreamName} },
            { ConfAccountSettingsTypeEn.AmazonS3, new StorageAccounts.TagID[] { StorageAccounts.TagID.Type, StorageAccounts.TagID.AccountName, StorageAccounts.TagID.AccessKey, StorageAccounts.TagID.AccessKeySecret, StorageAccounts.TagID.BucketName, StorageAccounts.TagID.Region, StorageAccounts.TagID.URL, StorageAccounts.TagID.CameraID, StorageAccounts.TagID.FileDuration} }
        };

        /// <summary>
        /// Mapping Storage accounts type to its element
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public Dictionary<StorageAccounts.TagID, IDynControl> GetControlsByAccount(ConfAccountSettingsTypeEn account)
        {
            Dictionary<StorageAccounts.TagID, IDynControl> dict = new Dictionary<StorageAccounts.TagID, IDynControl>();

            StorageAccounts.TagID[] vs = null;
            // An account type with no entry in the map yields an empty dictionary rather than an
            // exception.
            if (!ControlsByAccount.TryGetValue(account, out vs) || vs == null)
                return dict;

            if (vs.Length == 0)
                return dict;

            // Entries follow the array order, and any tag listed twice for one type is added only
            // once.
            foreach (StorageAccounts.TagID id in vs)
            {
                if (!dict.ContainsKey(id))
                {
                    dict.Add(id, Get(Enum.GetName(typeof(StorageAccounts.TagID), id)));
                }
            }
            return dict; 
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dict">The dictionary</param>
        public StorageAccountsPage(IDictionary<string, IDynControl> dict)
        {
            // The dictionary is kept by reference and not copied, so later changes to it show
            // through every accessor.
            m_controls = dict;
        }

        /// <summary>
        /// All the controls that are contained in the xml layout, but some excluded tags.
        /// </summary>
        /// <param name="exclude">The exclude tags.</param>
        /// <returns></returns>
        public IEnumerable<IDynControl> All(params StorageAccounts.TagID[] exclude)
        {
            foreach (StorageAccounts.TagID id in Enum.GetValues(typeof(StorageAccounts.TagID)))
            {
                // Every enum member is yielded unless excluded, including tags with no control,
                // which come back as the shared fallback.
                if (!exclude.Contains(id))
                {
                    yield return Get(id.ToString());
                }
            }
        }
    }
}
