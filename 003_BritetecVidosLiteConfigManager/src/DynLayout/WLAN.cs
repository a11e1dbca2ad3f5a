/*
 * Layout control registered under the class name "wlan" that hands its work to DControl, a
 * WLANControl constructed with this object as owner: attributes, loading and saving values,
 * incoming values, read/write errors, reset and child creation. It also acts as a control group,
 * keeping a duplicate-free list of child controls that others add and remove.
 */
using System;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WLAN : DynControl<WLANControl>, IDynControlGroup
    {
        public override ClassInfo ClassInfo
        {
            get
            {
                // Each read builds a new ClassInfo pairing the "wlan" name with the factory.
                return new ClassInfo("wlan", CreateDynControl);
            }
        }
        public static IDynControl CreateDynControl(Attributes a)
        {
            // The attributes argument is not used; every instance starts the same.
            return new WLAN();
        }

        public override void SetAttribute(string key, string val)
        {
            // important values for controlgroups
            // must always be send to child controls
            base.SetAttribute(key,val);
            // Only "ssidctrl" goes further than the base class; its value is handed to
            // DControl.ExternalControlSSID.
            if (key == "ssidctrl")
            {
                DControl.ExternalControlSSID = val;
            }
        }
        public override void LoadValues()
        {
            // Resets both this control and DControl first, so values load into a cleared state.
            Reset();
            DControl.LoadValues();
        }

        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        protected List<IDynControl> m_childControls = new List<IDynControl>();
        public WLAN()
        {
            m_control = new WLANControl(this);
        }

        public override void FinishControlCreation()
        {
            DControl.CreateControls();
        }


        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }

        public IEnumerable<IDynControl> ChildControls => m_childControls;

        /// <summary>
        /// Duplicates are ignored, and removing an absent control does nothing.
        /// </summary>
        public void AddControl(IDynControl control)
        {
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }

        public override string GuiValue
        {
            get { return DControl.GuiValue; }
            // Reads come from DControl while writes go to the base implementation.
            set { base.GuiValue = value; }
        }
    }
}
