/*
 * Puts a flat WinForms tab control in front of the logic tab control. Each tab page's Tag holds
 * its dynamic page object, so lookup, removal, enabling and recreation walk the tab pages and
 * match on the page's absolute CID. Tab switches use a pair of handlers: Deselecting records
 * whether the page being left has changed values, and Selecting then saves that page, cancels the
 * switch and reselects the target once the save callback reports success. Window locking is
 * counted so only the outermost lock and unlock reach the native call. Layout reloads are posted
 * to the control's UI thread, waiting for its handle if it has none yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

using Britetec;
using Britetec.Util;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Design;
using FlatTabControl;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout {

    public class FormsDynTabControl : LogicDynTabControl {
        #region Lock Window Dll Import

        /// <summary>
        /// Native user32 call: a window handle stops that window from drawing, and IntPtr.Zero
        /// releases the lock and repaints it.
        /// </summary>
        [DllImport("user32")]
        public static extern bool LockWindowUpdate(IntPtr hwnd);
        
        #endregion

        #region Private Variables

        /// <summary>
        /// Created in the constructor. Its Tag points back to this instance, and each of its
        /// TabPages carries a LogicDynTabPage in its Tag.
        /// </summary>
        private FlatTabControl.FlatTabControl m_formsControl = null;
        /// <summary>
        /// Set only by FormsControlEnabled, so RemoveTabPages can tell a deliberate disable from
        /// the temporary ones done while pages are added or removed.
        /// </summary>
        protected bool m_disabledSet = false;
        DynToolStrip m_toolStrip = null;
        /// <summary>
        /// Set by OnDeselecting when the page being left has changed values, then read and cleared
        /// by the next OnSelecting.
        /// </summary>
        protected bool m_saveChanges = false;
        /// <summary>
        /// Holds the tab being left while a save is pending, and null otherwise.
        /// </summary>
        private TabPage deselectedPage = null;

		#endregion
		#region Translation

		/// <summary>
		/// Looks up the text under the "FormsDynTabControl" translation context.
		/// </summary>
		protected string tr(string text)
		{
			return Translator.Translate("FormsDynTabControl", text);
		}
		#endregion
        #region Public Properties

        public FlatTabControl.FlatTabControl FormsControl {
            get { return m_formsControl; }
        }
        /// <summary>
        /// The tab control serves as the invoke target, so callers that marshal through Sync (such
        /// as the loader in RecreateTabPage) run on its UI thread.
        /// </summary>
        public override System.ComponentModel.ISynchronizeInvoke Sync {
            get { return m_formsControl; }
        }
        /// <summary>
        /// Maps the selected WinForms tab to its page through Tag. The setter expects a
        /// FormsDynTabPage, so another page type fails there.
        /// </summary>
        protected override LogicDynTabPage CurrentSelectedTab {
            get {
                if (m_formsControl.SelectedTab == null)
                    return null;
                return m_formsControl.SelectedTab.Tag as LogicDynTabPage;
            }
            set { m_formsControl.SelectedTab = (value as FormsDynTabPage).TabPage; }
        }

        public override int SelectedIndex {
            get { return m_formsControl.SelectedIndex; }
            set { m_formsControl.SelectedIndex = value; }
        }

        public DynToolStrip ToolStrip {
            set { m_toolStrip = value; }
        }

        /// <summary>
        /// When a tool strip is attached, its selected button ID is the page group. Setting the
        /// group also checks the matching button, so the strip and the base value stay in step.
        /// </summary>
        protected override string SelectedPageGroup {
            get { 
                if ( m_toolStrip == null )
                    return base.SelectedPageGroup;
                else
                    return m_toolStrip.SelectedID;
            }
            set {
                base.SelectedPageGroup = value;
                if ( m_toolStrip != null )
                    m_toolStrip.CheckButton(value);
            }
        }
        #endregion
        #region Construktor

        public FormsDynTabControl(
            IResourceView resourceView, 
            IConfigView deviceConfigView)
            : base(resourceView, deviceConfigView) {
            //
            // create forms tabcontrol
            //
            m_formsControl = new FlatTabControl.FlatTabControl();
            m_formsControl.ShowToolTips = true;
            // The control asks this callback for the pens and brushes used to draw each tab.
            m_formsControl.CustomPaintTools = CustomPaint;

            SetupFormsControl();
        }

        /// <summary>
        /// Gives red error colours only to the selected tab whose page has IO errors. Every other
        /// case returns null.
        /// </summary>
        private FlatTabControl.FlatTabControl.PaintTools CustomPaint(TabPage tp, bool tabSelected, bool tabInEditMode, bool mouseDown, bool isMouseHover)
        {
            if (tabSelected && tp.Tag != null && tp.Tag is FormsDynTabPage) {

			var page = tp.Tag as FormsDynTabPage;
			if (page.IoErrors != null && page.IoErrors.Count > 0)
			{    
				return new FlatTabControl.FlatTabControl.PaintTools
				{
					border = new Pen(IxdalinColors2.IxdalinRed_Error),
					background = new SolidBrush(IxdalinColors2.IxdalinRedW75),
					text = new SolidBrush(IxdalinColors2.IxdalinRed)
				};

			}
             }
			return null;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// The unhooking and the base shutdown run inside one window lock, so the control does not
        /// redraw between the steps.
        /// </summary>
        public override void Shutdown() {
            LockWindowUpdate(); 
            if (m_formsControl != null)
               m_formsControl.Deselecting -= OnDeselecting;
            if ( m_formsControl != null)
                m_formsControl.Selecting -= OnSelecting;
            base.Shutdown();
            UnLockWindowUpdate();
        }

        private void SetupFormsControl() {
            m_formsControl.Tag = this;
            m_formsControl.Name = "FormsDynTabControl";
            
            // Deselecting and Selecting together carry the save-before-switch handshake described
            // at OnSelecting.
            m_formsControl.SelectedIndexChanged += new EventHandler(OnTabIndexChanged);
            m_formsControl.Deselecting += OnDeselecting;
            m_formsControl.Selecting += OnSelecting;
        }

		/// <summary>
		/// Does nothing once the control is gone. With a handle it posts the base reload to the UI
		/// thread; without one it waits for HandleCreated and posts it then.
		/// </summary>
		public override void ReloadLayout(params string[] skip)
		{
            if ( m_formsControl == null) return;
            if ( m_formsControl.IsDisposed) return;

            if (m_formsControl.IsHandleCreated) {
                // A lambda, as below: a delegate made from base.ReloadLayout is run through reflection by
                // BeginInvoke, which under Mono calls this override again, queueing it for ever.
                m_formsControl.BeginInvoke(new Action<string[]>((h) => base.ReloadLayout(h)), new Object[] { skip });
                return;
            }

            EventHandler heandleCreated = null;
            // The handler unsubscribes itself first, so a later handle re-creation does not start
            // the reload again.
            heandleCreated = (o, a) => {
                m_formsControl.HandleCreated -= heandleCreated;

                m_formsControl.BeginInvoke(new Action<string[]>((h) => {
                    base.ReloadLayout(h);
                }), new Object[] { skip });
            };

            m_formsControl.HandleCreated += heandleCreated;
		}

		/// <summary>
		/// Marks every page whose CID matches as always disabled (status false) or enabled. If that
		/// disabled the selected page, selection continues at index 0 with enabled false.
		/// </summary>
		public override void EnableTabPage( string cid, bool status ) {
            bool unselected = false;

            for (int i = 0; i < m_formsControl.TabPages.Count; i++) {
                TabPage tp = m_formsControl.TabPages[i];

                LogicDynTabPage dtp = tp.Tag as LogicDynTabPage;
				if (cid == dtp.ConfigXmlPage.AbsoluteCID ) {
                    unselected = CurrentSelectedTab == dtp && !status;

					dtp.SetAlwaysDisabled(!status, false);
				}
			}
			m_formsControl.Invalidate();

            if (unselected) {
                ContinueCreateActivateSelectedPage(false, 0);
            }
		}

        /// <summary>
        /// Finds the page's position in the XML page list, filtered to the current page group, or
        /// the whole list when no group is set. Example: pages A(g1), B(g2), C(g1) with group g1
        /// give C index 1.
        /// </summary>
        private bool TryGetIndex(ConfigXmlPage configXmlPage , out int  index)
        {
            index = -1;
            if(configXmlPage == null) return false;
            var TabPages = ConfigXml.ConfigXmlPages.Where(x => 
                string.IsNullOrEmpty( SelectedPageGroup) ||  SelectedPageGroup == x.PageGroup).ToList<ConfigXmlPage>();
            if (TabPages.Contains(configXmlPage))
            {
                index = TabPages.IndexOf(configXmlPage);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Keeps tabs in XML order by inserting the new one before the first tab with a larger
		/// filtered index. Example: existing tab indices 0 and 3 with a new index of 2 put it at
		/// position 1. Tabs that are not in the filtered list get -1 and never trigger an insert.
		/// With no larger index, or no tabs, the new tab is appended.
		/// </summary>
		public override void AddDynTabPage(ConfigXmlPage configXmlPage) {
			base.AddDynTabPage(configXmlPage);

			FormsDynTabPage dtp = new FormsDynTabPage(
				this, configXmlPage, ConfigXml.ConfigXmlPageGroups,
				m_formsControl.TabRectSize, null);

            bool isAdded = false;
            int index;
            if (m_formsControl.TabPages.Count > 0 && TryGetIndex(configXmlPage, out index)) {
                int[] tabIndices = new int[m_formsControl.TabPages.Count];
                for (int i = 0; i < m_formsControl.TabPages.Count; ++i)
                { 
                    int tindex;
                    if (TryGetIndex((m_formsControl.TabPages[i].Tag as FormsDynTabPage)?.ConfigXmlPage, out tindex))
                        tabIndices[i] = tindex;
                    else
                        tabIndices[i] = -1;
                }
                for (int i = 0; i < tabIndices.Length; i++) {
                    if (index < tabIndices[i]) {
                        m_formsControl.TabPages.Insert(i, (TabPage)dtp.TabPage);
                        isAdded = true;
                        break;
                    }
                }
            }
            if (!isAdded)
                m_formsControl.TabPages.Add((TabPage)dtp.TabPage);

            FormsControl.Invalidate();
		}

        /// <summary>
        /// Returns the tabs whose CID is listed in pages. A non-empty group further limits them to
        /// that group's pages.
        /// </summary>
        private IEnumerable<TabPage> GetTabPages(string[] pages, string selectedPageGroup) {
            if ( pages.Length == 0 ) return Enumerable.Empty<TabPage>();

            List<TabPage> pagesToBeRecreated = new List<TabPage>();
            foreach ( TabPage tp in m_formsControl.TabPages ) {
                LogicDynTabPage dtp = tp.Tag as LogicDynTabPage;

                if ( tp != null ) {
                    if ( selectedPageGroup.Length > 0 && ( selectedPageGroup != dtp.ConfigXmlPage.PageGroup ) ) continue;
                    if ( pages.Contains( dtp.ConfigXmlPage.AbsoluteCID ) ) pagesToBeRecreated.Add( tp );
                }
            }
            return pagesToBeRecreated;
        }

		/// <summary>
		/// continueWith runs on every path: at once when there is nothing to recreate, or after the
		/// pages are rebuilt.
		/// </summary>
		public override void RecreateTabPage(string[] pages, Action continueWith = null ) {
            if ( pages.Length == 0 ) {
                continueWith?.Invoke();
                return;
            }
            var pagesToBeRecreated = GetTabPages( pages, SelectedPageGroup );
            if (pagesToBeRecreated.Count() > 0) {
                // LoadMissingValues is handed recreate to run once values arrive. When it returns
                // false, recreate runs here directly instead.
                PreLoader loader = new PreLoader();
               
                // Each page is rebuilt before continueWith runs, and the repaint comes last.
                Action recreate = () =>
                {
                    pagesToBeRecreated
                    .Select(p => p.Tag as LogicDynTabPage)
                    .ToList()
                    .ForEach(p => p.RecreatePage(null, false, true));

                    continueWith?.Invoke();

                    FormsControl.Invalidate();
                };
                if ( !loader.LoadMissingValues(ResourceView.Targets, ResourceView,
                    pagesToBeRecreated.Select( p => ( p.Tag as LogicDynTabPage ).ConfigXmlPage),
                    recreate, Sync, 5000)) {
                        recreate();
                }
			}
            else
                continueWith?.Invoke();
        }        

		/// <summary>
		/// Removes the old tabs first, then lets the base decide whether pages can be shown now.
		/// Only in that case are the tabs built here, under the m_pages lock.
		/// </summary>
		protected override bool CreateTabPages(bool firstRequest = true) {
            RemoveTabPages(); // Clean old tabs

            bool activate = base.CreateTabPages(firstRequest);
            if (activate) {
                // While m_init is set, OnDeselecting skips its change check, so tab changes caused
                // by rebuilding never start a save.
                m_init = true;

                lock (m_pages) {
                    RemoveTabPages();
                    if (ConfigXml != null) {

                        // Tabs follow the order of the pages in the configuration XML, not the
                        // order in m_pages.
                        var showTabs = m_pages.OrderBy(x => ConfigXml.ConfigXmlPages.IndexOf(x)).ToList();

                        // True whenever the XML has any pages. Together with an empty showTabs it
                        // means every page was filtered out, and the info page is shown in its
                        // place.
                        var noTabsButXmlContainsTabs = ConfigXml.ConfigXmlPages.Count > 0;
                        if (showTabs.Count() == 0 && noTabsButXmlContainsTabs)
                        {
                            var configXmlInfo = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("info_message");
                            if (configXmlInfo != null) {
                                InfoMessageItem = new InfoMessageItem( tr("Configuration Manager"),
                                                                       tr("No relevant settings available for selected devices."),
                                                                       InfoMessageIcon.Wrench);
                                var item = configXmlInfo.ConfigXmlPages.FirstOrDefault();
                                if (item != null)
                                    showTabs.Add(item);
                            }
                        }

						bool fullScreen = false;
						// Full screen applies only when exactly one tab is shown and its
						// "fullScreen" attribute equals "True", case ignored. It hides the headers
						// and collapses the resource view; every other case restores both.
						if (showTabs.Count == 1 && showTabs.FirstOrDefault().Attributes.TryGetValue("fullScreen", out var v) && v.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
						{
							fullScreen = true;
						}
						m_formsControl.HeadersVisible = !fullScreen;
						this.ResourceView.Collapsed = fullScreen;

						// Disabled while the pages are added, as in RemoveTabPage: Mono's tab control takes the focus when it gets
						// its first page (user32's does not), so the filter box lost the keys typed while a selection came in.
						m_formsControl.Enabled = false;
                        foreach( var configXmlPage in showTabs )
						{
							FormsDynTabPage dtp = new FormsDynTabPage(
								this, configXmlPage, ConfigXml.ConfigXmlPageGroups,
								m_formsControl.TabRectSize, null);

							m_formsControl.Controls.Add((TabPage)(dtp.TabPage));
						}
						m_formsControl.Enabled = true;
                    }
                }

                m_init = false;
            }
			FormsControl.Invalidate();
            return activate;
		}

        /// <summary>
        /// Write-only. Disabling through this property sets m_disabledSet, which RemoveTabPages
        /// later uses to re-enable the control.
        /// </summary>
        public bool FormsControlEnabled {
            set {
                if (FormsControl != null) {
                    FormsControl.Enabled = value;
                    m_disabledSet = !value;
                }
            }
        }

		/// <summary>
		/// Counts nested locks, and only the first one locks the native window. Example: two locks
		/// and two unlocks call user32 once to lock and once to release. A failing call is only
		/// logged.
		/// </summary>
		public override void LockWindowUpdate() {
            bool firstLock = m_windowUpdateLocked == 0;
            m_windowUpdateLocked++;

            if ( !firstLock )
                return;

			try {
                LockWindowUpdate( m_formsControl.Handle );
            }
            catch {
                Logger.Log( "Info", "LockWindowUpdate Failed" );
            }
		}

		/// <summary>
		/// The count never drops below zero, so an unlock with no lock held does nothing. Only the
		/// unlock that takes the count from 1 to 0 releases the window.
		/// </summary>
		public override void UnLockWindowUpdate() {
            bool lastUnlock = m_windowUpdateLocked == 1;
            m_windowUpdateLocked--;

            if ( m_windowUpdateLocked < 0 )
                m_windowUpdateLocked = 0;

            if ( lastUnlock ) {
				try { LockWindowUpdate(IntPtr.Zero); }
				catch { Logger.Log( "Info", "UnLockWindowUpdate Failed" ); }
				// Mono has no user32 LockWindowUpdate, whose unlock repaints the window with all its children; a
				// control that took new values without a repaint of its own (the scheduler's days) showed the old ones.
				if ( Type.GetType("Mono.Runtime") != null )
					InvalidateAll( m_formsControl );
			}
		}

		/// <summary>
		/// Invalidates the control and every descendant, depth first.
		/// </summary>
		private static void InvalidateAll( Control control ) {
			control.Invalidate();
			foreach ( Control child in control.Controls )
				InvalidateAll( child );
		}

		/// <summary>
		/// Clears m_selectedPage if the removed page was selected, so no later step works on a
		/// disposed page. Each matching tab has its handlers removed before it is disposed.
		/// </summary>
		public override void RemoveTabPage(String cid) {
			base.RemoveTabPage(cid);

            m_formsControl.Enabled = false;

            if (SelectedPageAbsoluteCID == cid)
                m_selectedPage = null;

			foreach (TabPage tabPage in m_formsControl.TabPages)
			{
				LogicDynTabPage dtp = (LogicDynTabPage)tabPage.Tag;
				if (dtp != null && dtp.ConfigXmlPage.AbsoluteCID == cid) {
					RemoveEventsHandlers(dtp);
					tabPage.Dispose();
					m_formsControl.TabPages.Remove(tabPage);
				}
			}

            m_formsControl.Enabled = true;
		}

		/// <summary>
		/// Re-enables the control if FormsControlEnabled disabled it, then removes the pages inside
		/// a window lock.
		/// </summary>
		public override void RemoveTabPages() {
            if (!FormsControl.Enabled && m_disabledSet)
                FormsControlEnabled = true;

			this.LockWindowUpdate();

			base.RemoveTabPages();

            UnLockWindowUpdate();
		}

		/// <summary>
		/// Unhooks and disposes every tab that holds a page.
		/// </summary>
		protected override void PrepareToRemoveTabPages() {
			base.PrepareToRemoveTabPages();

			// A page that holds the active control hands it to the tab control first (Mono fails on the removed page).
			ContainerControl container = m_formsControl.GetContainerControl() as ContainerControl;
			if (container != null && container.ActiveControl != m_formsControl && m_formsControl.Contains(container.ActiveControl))
				container.ActiveControl = m_formsControl;

			foreach (TabPage tabPage in m_formsControl.TabPages)
			{
				LogicDynTabPage dtp = (LogicDynTabPage)tabPage.Tag;
				if (dtp != null) {
					RemoveEventsHandlers(dtp);
					tabPage.Dispose();
				}
			}
		}

		/// <summary>
		/// After the base reset, every tab's page is frozen.
		/// </summary>
		public override void ResetTabPages() {
			base.ResetTabPages();

            foreach ( TabPage tp in m_formsControl.TabPages ) {
                LogicDynTabPage dtp = tp.Tag as LogicDynTabPage;
                dtp.Freeze(true);
            }
        }

        public override void ClearValuesChanged() {
            foreach (TabPage tp in m_formsControl.TabPages) {
                LogicDynTabPage dtp = tp.Tag as LogicDynTabPage;
                dtp.ClearValuesChanged();
            }
        }

		/// <summary>
		/// If the tabs can be built now, the last selected page is activated at once. Otherwise
		/// activation is kept in m_afterTabPagesCreated to run once the tabs exist.
		/// </summary>
		public override void CreateActivateLastSelectedTabPage() {
			if (CreateTabPages(true))
				FinishCreateActivateLastSelectedTabPage();
			else
				m_afterTabPagesCreated = FinishCreateActivateLastSelectedTabPage;
		}
        /// <summary>
        /// Looks for the tab whose CID matches SelectedPageAbsoluteCID. Example: with three tabs
        /// and no match, index ends at 3 and isEnabled stays false.
        /// </summary>
        private void FinishCreateActivateLastSelectedTabPage() {
            int index = 0;
            bool isEnabled = false;

            // Find last selected tab page
            for (index = 0; index < m_formsControl.TabPages.Count; index++) {
                LogicDynTabPage dtp = m_formsControl.TabPages[index].Tag as LogicDynTabPage;
                if (dtp != null && dtp.ConfigXmlPage.AbsoluteCID == SelectedPageAbsoluteCID) {
                    isEnabled = !dtp.m_alwaysDisabled;
                    break;
                }
            }

            ContinueCreateActivateSelectedPage(isEnabled, index);
        }

		protected override int GetPagesCount() {
			return m_formsControl.TabPages.Count;
		}
		protected override LogicDynTabPage GetPageByAbsoluteCID( String absoluteCID ) {
			LogicDynTabPage updtp = null;

			foreach (TabPage currentTabPage in m_formsControl.TabPages)
			{
				LogicDynTabPage dtp = (LogicDynTabPage)currentTabPage.Tag;
				if (dtp != null && dtp.ConfigXmlPage.AbsoluteCID == absoluteCID) {
					updtp = dtp;
					break;
				}
			}

			return updtp;
		}

        /// <summary>
        /// Returns when there is no tab or no selection. Off the device manager's thread it re-runs
        /// there synchronously. Otherwise it freezes the previous page and completes activation
        /// inside one window lock.
        /// </summary>
        protected override void ActivatePage() {
			if ( GetPagesCount() == 0 )
                return;
            if (FormsControl.SelectedTab == null)
                return;

            if ( DeviceManager.SynchronizingObject.InvokeRequired) {
                DeviceManager.SynchronizingObject.Invoke( new Action( ActivatePage ), null );
                return;
            }

			LockWindowUpdate();
            
            if ( m_selectedPage != null )
                m_selectedPage.Freeze(true);

            CompleteActivatePage();

			UnLockWindowUpdate();
		}

        /// <summary>
        /// Sets m_init around the programmatic index change, so the Deselecting it raises does not
        /// check for changes or start a save.
        /// </summary>
        private void ActivatePage(int index) {
            m_init = true;
            m_formsControl.SelectedIndex = index;
            ActivatePage();
            m_init = false;
        }

		#endregion
        #region Public Methods, Save Button

        /// <summary>
        /// A hidden control leaves the save button state unchanged.
        /// </summary>
        public override void SaveButtonEnabled( bool enabled ) {
            if (!m_formsControl.Visible )
                return;
            base.SaveButtonEnabled(enabled);
        }

        #endregion

        /// <summary>
        /// When the page being left has changes, the switch is cancelled and the page is saved. The
        /// pageValuesSaved callback then selects the target tab. That second Selecting passes
        /// through, because m_saveChanges is already cleared.
        /// </summary>
        protected void OnSelecting(object sender, TabControlCancelEventArgs e)
        {
            if (m_saveChanges)
            {
                m_saveChanges = false;

                Action<IConfigView, LogicDynTabPage, bool, string> afterSave = null;
                bool saveSucceeded = false;

                // Ignores saves of pages other than the current one and stays subscribed for them.
                // For the current page it unsubscribes, records the result and switches tabs only
                // on success.
                afterSave = (IConfigView c, LogicDynTabPage p, bool success, string s) => {

                    if (m_selectedPage != p)
                        return;

                    p.RemoveIoTaks();

                    IConfigView.pageValuesSaved -= afterSave;
                    saveSucceeded = success;

                    if (success) 
                        m_formsControl.SelectedTab = e.TabPage;


                    afterSave = null;
                };
                IConfigView.pageValuesSaved += afterSave;


				// When the page already has a write task, no new save starts, and the switch waits
				// for that task's callback.
				if (m_selectedPage != null)
                {
                    if (!m_selectedPage.HasWriteTask())
                        m_selectedPage.SaveValues(null);
                    // afterSave is still set here unless a save callback already ran synchronously
                    // and cleared it; in that case the tab is only left uncancelled when that save
                    // succeeded, because the selection was already handled.
                    if ( afterSave != null || !saveSucceeded)
                        e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs before OnSelecting and decides whether the coming selection must save first.
        /// </summary>
        protected void OnDeselecting(object sender, TabControlCancelEventArgs e)
        {
            if(!m_init)
                m_selectedPage?.OnDeselecting();

            // A save is needed only outside initialization, and only when the current page reports
            // changed values.
            m_saveChanges = !m_init && m_selectedPage != null && m_selectedPage.CheckChangedValues(true);

            deselectedPage = m_saveChanges ? m_formsControl.SelectedTab : null;

            // With nothing to save, the page's buttons are disabled as it is left.
            if (!m_saveChanges && m_selectedPage != null)
                m_selectedPage.ButtonSetEnabled = false;
        }
    }
}
