using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class G4adCustomTour : DynControl<G4adCustomTourControl>, IDynControlGroup
    {
        /// <summary>
        /// ClassInfo-Instance
        /// </summary>
        static ClassInfo m_classInfo = null;

        /// <summary>
        /// Get-Accessor Controlinformations
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                // Each call builds a new ClassInfo under the same name; GetClassInfo instead
                // caches one instance in m_classInfo.
                return new ClassInfo("g4adcustomtour",
                                     new ClassInfo.CreateControlDelegate((Attributes a) => { return new G4adCustomTour(); })
                                     );
            }
        }


        // Factory-Methods *********************************************************
        //**************************************************************************
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new G4adCustomTour();
        }

        /// <summary>
        /// Gibt Referenz auf ClassInfo der Klasse zurück
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            // The cached instance is created lazily on first request and reused afterwards.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("g4adcustomtour");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>
        /// Called vom RWHandler, um dem Control mitzuteilen, dass ein Wert in Vidos geschrieben wurde
        /// </summary>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }
        public override void Freeze(bool on)
        {
            // The base state changes first; RWError reads State, so the editor and the wrapper
            // must agree on freeze.
            base.Freeze(on);
            DControl.Freeze(on);
        }
        public override void LoadValues()
        {
            // Reset runs before loading so values left from an earlier load do not mix with the
            // newly requested ones.
            Reset();
            DControl.LoadValues();
        }

        /// <summary>
        /// Setzt das Control auf Startwerte zurück
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }

        /// <summary>
        /// Lieferung Vidos-Wert an das Control
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        /// <summary>
        /// Fehler beim Vidos-Zugriff auf die angeforderte id
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            // Errors are dropped while frozen, when no ValueOptions come with them, or while the
            // cover is shown, so the editor only reports failures it can act on.
            if (State == ControlState.Freeze || vo == null || CoverVisible)
                return;
            DControl.RWError(id, vo);
        }

        protected List<IDynControl> m_childControls = new List<IDynControl>();
        /// <summary>
        /// Konstruktor
        /// </summary>
        public G4adCustomTour()
        {
            // The editor receives this wrapper so it can reach the layout side.
            m_control = new G4adCustomTourControl(this);
        }

        /// <summary>
        /// Fertigstellen der Control-Erstellung
        /// </summary>
        public override void FinishControlCreation()
        {
            // The editor builds its child controls only once layout creation is finished.
            DControl.CreateControls();
        }

        // ***************** IDynControlGroup *******************
        #region IDynControlGroup


        /// <summary>
        /// Same as m_childControls but can be used via IDyncControlGroup
        /// </summary>
        public IEnumerable<IDynControl> ChildControls
        {
            // The live list is returned, so callers see later additions and removals.
            get { return m_childControls; }
        }

        /// <summary>
        /// Hinzufügen eines DynLayout-Controls
        /// </summary>
        public void AddControl(IDynControl control)
        {
            // Duplicates are ignored, so adding the same control twice keeps one entry.
            if (!m_childControls.Contains(control))
                m_childControls.Add(control);
        }

        /// <summary>
        /// Entfernen eines DynLayout-Controls
        /// </summary>
        public void RemoveControl(IDynControl control)
        {
            // Removing a control that was never added does nothing.
            if (m_childControls.Contains(control))
                m_childControls.Remove(control);
        }
        #endregion
    }
}
