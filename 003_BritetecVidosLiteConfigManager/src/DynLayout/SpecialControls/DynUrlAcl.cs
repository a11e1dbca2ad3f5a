/*
 * Builds URL ACL "-user" argument strings from a dynamic layout's registered controls. Controls
 * keyed "HTTP/<name>" or "HTTPS/<name>" whose value is "True" each add the SID for <name>, which
 * is either the current Windows user or a WellKnownSidType name. LoadValues writes Get's result
 * for every registered key into its control and bound attributes, then raises the value-received
 * event. Class metadata is built lazily once and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;



namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class DynUrlAcl : DynControlManager<object>
    {

        /// <summary>
        /// Shared by every instance; stays null until the first GetClassInfo call fills it.
        /// </summary>
        private static ClassInfo m_classInfo;

        public static IDynControl CreateDynControl(Attributes a)
        {

            return new DynUrlAcl();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new DynUrlAcl();
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public static ClassInfo GetClassInfo()
        {

            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("urlacl");
                m_classInfo.createControl = CreateDynControl;
                // Desktop and web creation both go through the same factory.
                m_classInfo.createWebControl = CreateDynControl;
            }

            return m_classInfo;
        }

        public override void LoadValues()
        {
            // Values are pushed before the event is sent, so listeners read the updated values.
            SetValuesForRegistredControls();
            this.SendEventValueReceived();
        }

        public static SecurityIdentifier GetSID(string controlKey)
        {
            SecurityIdentifier sid = null;
            if (controlKey == "CurrentUser")
            {
                sid = WindowsIdentity.GetCurrent().User;
            }
            else
            {

                // Names that don't parse leave sid null, and Get then skips them.
                if (Enum.TryParse(controlKey, out WellKnownSidType wkst))
                {
                    sid = GetSID(wkst);
                }
            }
            return sid;
        }

        public static SecurityIdentifier GetSID(WellKnownSidType wkst)
        {
            // With no domain SID, only SID types that need no domain can be built here.
            return new SecurityIdentifier(wkst, null);
        }

        /// <summary>
        /// Returns the "-user" arguments for the keys HTTP and HTTPS, false for all other keys
        /// </summary>
        public override object Get(string key)
        {
            // Only a bare "HTTP" or "HTTPS" key builds an argument string.
            string[] kzHttp = key.Split('/');
            if (kzHttp.Length == 1)
            {
                if (kzHttp[0] == "HTTP" || kzHttp[0] == "HTTPS")
                {

                    List<string> sidList = new List<string>();
                    foreach (KeyValuePair<string, IDynControl> keyCtrl in m_registeredControlsByKey)
                    {
                        // Compares against bool.ToString(), so the control value must be exactly
                        // "True".
                        if (true.ToString() == keyCtrl.Value.ValueString)
                        {
                            string[] kz = keyCtrl.Key.Split('/');
                            // For example, "HTTPS/CurrentUser" set to "True" counts for the HTTPS
                            // key only.
                            if (kz.Length == 2 && kz[0] == kzHttp[0])
                            {
                                SecurityIdentifier sid = GetSID(kz[1]);
                                if (sid != null)
                                {
                                    sidList.Add(sid.Value);
                                }
                            }
                        }
                    }

                    StringBuilder sb = new StringBuilder();

                    foreach (var item in sidList)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" ");
                        }
                        // Two SIDs A and B give "-user A -user B"; no checked controls give an
                        // empty string.
                        sb.Append($"-user {item}");
                    }


                    return sb.ToString();
                }
            }

            // Every other key, including the two-segment control keys, yields a boxed false.
            return false;
        }

        /// <summary>
        /// Sets values for controls registered in dialog
        /// </summary>
        void SetValuesForRegistredControls()
        {


            foreach (KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey)
            {
                // Each registered control gets back its own key's result, so "HTTP/..." controls
                // are set to "False".
                object value = Get(kvp.Key);

                if (value != null && kvp.Value != null)
                {
                    kvp.Value.ValueString = value.ToString();
                }
            }

            foreach (KeyValuePair<string, List<AttributeInfo>> kvp in m_registredAttibutesByKey)
            {
                object value = Get(kvp.Key);
                if (value != null && kvp.Value != null)
                {
                    foreach (AttributeInfo ai in kvp.Value)
                    {
                        // Attributes bound to a key receive the same string form as controls do.
                        ai.TargetIDynControl.SetAttribute(ai.AttributeName, value.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing; there is no state of its own to reset.
        /// </summary>
        public override void Reset()
        {

        }

    }
}
