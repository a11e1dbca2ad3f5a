/*
 * Plugs the storage management control into the dynamic layout. A lazily built class description,
 * shared by every instance, registers the name "storagemanagement", the user-privileges property
 * and a factory that creates this wrapper. Load, validate, save, reset and freeze calls are
 * forwarded to the inner control, with the base class handled first where it takes part, and
 * LoadValues resets before loading.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// The wrapper class for managing storage.
    /// </summary>
    public class StorageManagement : DynControl<StorageManagementControl>
    {
        #region Members

        /// <summary>
        /// Built on first use by GetClassInfo and reused afterwards.
        /// </summary>
        static ClassInfo m_classInfo;

        #endregion

        public override  ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }


        /// <summary>
        /// The attributes are not used; each call makes a new wrapper, whose constructor creates
        /// its control.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            StorageManagement dev = new StorageManagement();
            return dev;
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();

                m_classInfo.SetName("storagemanagement");
                m_classInfo.SetProperties(
                    DCProperties.UserPrivileges
                    );

                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>
        /// Call overload if necessary.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public override void SetAttribute(string key, string val)
        {
            // Every attribute goes to the base class first; only the secondary-recording key is
            // also passed on to the control.
            base.SetAttribute(key, val);
            if (key == "secondaryrecording")
            {
                // it's assumed that the device supports secondary recording,
                // so take the given value over
                DControl.ShowSecondaryRecording = (DynLayoutTools.ToBool(val));
            }
        }

        public override void LoadValues()
        {
            // Resetting first clears the wrapper and the control before fresh values are loaded.
            Reset();
            DControl.LoadValues();
        }

        public override bool IsValidData()
        {
            return DControl.IsValidData();
        }
        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Values are handed to the control under their id, together with the given options.
            DControl.SetValue(id, val, vo);
        }





        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }
        public override void Freeze(bool on)
        {            
            base.Freeze(on);
            DControl.Freeze(on);
        }

        public StorageManagement()
        {
            // Creates the inner control and passes this wrapper to it.
            m_control = new StorageManagementControl(this);
        }
    }
}
