/*
 * Holds the non-visual logic of a tab control whose pages come from a ConfigXml layout.
 * SetConfigXml resets the pages and returns the allowed page groups. CreateActivatePage or
 * SelectGroup then runs a PreLoader to fetch missing device values and fills m_pages with the
 * permitted pages of the selected group. Activation, recreation and the visible tabs are left to
 * empty virtual hooks that derived classes fill in. ReloadAfterDeviceReset watches device status
 * and network scans, and reloads the ResourceView on a timer once the devices are back.
 * SetConfigXml must run first, because MatchingPages yields nothing while ConfigXml is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout
{
	//---------------------------------------------------------
	// public class LogicDynTabControl
	//--------------------------------------------------------- 
	public class LogicDynTabControl : IDynTabControl
	{
		//---------------------------------------------------------
		public event Action<string> pageActivated;
		/// <summary>
		/// The accessors are empty, so handlers added here are discarded and never called.
		/// </summary>
		public event Action<string> groupChanged
		{
			add
			{
			}
			remove
			{
			}
		}
		/// <summary>
		/// Raised by UpdatePageGroups with entries of the form "group|translated name" once the
		/// group preloader has finished.
		/// </summary>
		public event Action<IEnumerable<string>> groupMapChanged;
		//---------------------------------------------------------
		public bool Enabled { get; set; }
		public IConfigView IConfigView { get; set; }
		public IResourceView ResourceView { get; set; }
		/// <summary>
		/// The static PageFilter, when set, wins over the stored CID and is returned as it stands,
		/// so a filter such as "x*" comes back with its asterisk.
		/// </summary>
		public string SelectedPageAbsoluteCID
		{
			get {
				if (!string.IsNullOrEmpty(PageFilter)) return PageFilter;
				return m_selectedPageAbsoluteCID;
			}
			set { m_selectedPageAbsoluteCID = value; }
		}
		/// <summary>
		/// Passed to both preloaders as their synchronizing object; the base returns null and
		/// derived classes can supply one.
		/// </summary>
		public virtual System.ComponentModel.ISynchronizeInvoke Sync => null; 
		 
		//---------------------------------------------------------
		//---------------------------------------------------------
		public static string PageFilter { get; set; }
		//---------------------------------------------------------
		public ConfigManager.ConfigXmlCollections.ConfigXml ConfigXml { get; protected set; }
		public InfoMessageItem InfoMessageItem { get; set; }
		private string m_selectedPageGroup = string.Empty;
		protected virtual string SelectedPageGroup
		{
			get { return m_selectedPageGroup; }
			set
			{
				m_selectedPageGroup = value;
			}
		}
		/// <summary>
		/// The base getter returns the page already stored; CompleteActivatePage reads it, so an
		/// override can hand back the tab actually shown.
		/// </summary>
		protected virtual LogicDynTabPage CurrentSelectedTab
		{
			get { return m_selectedPage; }
			set { m_selectedPage = value; SendTabIndexChanged(); }
		}
		public virtual int SelectedIndex
		{
			get { return m_selectedIndex; }
			set
			{
				m_selectedIndex = value;
				//---------------------------------------------------------
				SendTabIndexChanged();
				//---------------------------------------------------------					 
			}
		}
		/// <summary>
		/// Setting null leaves SelectedPageAbsoluteCID as it was.
		/// </summary>
		public LogicDynTabPage SelectedPage
		{
			get
			{
				return m_selectedPage;
			}
			set
			{
				m_selectedPage = value;
				if (m_selectedPage != null)
					SelectedPageAbsoluteCID = m_selectedPage.ConfigXmlPage.AbsoluteCID;
			}
		}
		/// <summary>
		/// Backed by a countdown: 5 means on and -1 means off. Each finished network scan subtracts
		/// one, so after five scans the reload is forced even if some device is still unavailable.
		/// </summary>
		public bool ReloadAfterDeviceReset
		{
			get { return m_reloadAfterDeviceReset != -1; }
			set
			{
				m_reloadAfterDeviceReset = value ? 5 : -1;
				if (value)
				{
					ResourceView.Targets.Devices.ForEach(d =>
					{
						// Removing the handler before adding it keeps each device subscribed once
						// when the property is set to true again.
						d.statusChanged -= DeviceStatusChanged;
						d.statusChanged += DeviceStatusChanged;
						d.ZombieTTL = 1;
					});
					NetworkScanRcpPlusDevices.networkScanDone += NetworkScanRcpPlusDevices_networkScanDone;
				}
				else
				{
					// Needs a non-null ResourceView, so SetConfigXml and Shutdown call this setter
					// before clearing anything.
					ResourceView.Targets.Devices.ForEach(d => d.statusChanged -= DeviceStatusChanged);
					NetworkScanRcpPlusDevices.networkScanDone -= NetworkScanRcpPlusDevices_networkScanDone;
				}
			}
		}
		//---------------------------------------------------------
		protected List<ConfigXmlPage> m_pages = new List<ConfigXmlPage>();
		protected LogicDynTabPage m_selectedPage;
		private int m_selectedIndex;
		//---------------------------------------------------------
		protected bool m_init = false;
		/// <summary>
		/// Nesting count of LockWindowUpdate calls; UnLockWindowUpdate never lets it drop below
		/// zero.
		/// </summary>
		protected int m_windowUpdateLocked = 0;
		protected bool m_createActivateFirstPage;
		protected string m_selectedPageAbsoluteCID;
		/// <summary>
		/// Deferred select-and-activate step stored by CreateActivatePage while the preloader is
		/// still fetching; CreateTabPagesContinue runs it once and then clears it.
		/// </summary>
		protected Action m_afterTabPagesCreated;
		/// <summary>
		/// Cancelled and replaced on every new request, and set to null once its continuation has
		/// run.
		/// </summary>
		protected PreLoader m_preLoader;
		//---------------------------------------------------------
		private PageGroupPreLoader m_preLoaderGroups;
		//---------------------------------------------------------
		protected int m_reloadAfterDeviceReset = -1;
		//---------------------------------------------------------
		protected bool m_shutdown;
		//---------------------------------------------------------
		protected bool m_freeze = true;
		//---------------------------------------------------------

		//---------------------------------------------------------
		// public LogicDynTabControl(IResourceView, IConfigView)
		//---------------------------------------------------------
		public LogicDynTabControl(IResourceView resourceView, IConfigView configView)
			: base()
		{
			IConfigView = configView;
			ResourceView = resourceView;
			SelectedPageAbsoluteCID = string.Empty;
		}
		//---------------------------------------------------------
		//---------------------------------------------------------
		private List<string> GetAllowedPageGroups(ConfigXml configXml, IResourceView resourceView, IEnumerable<string> pageGroups = null)
		{
			var ret = new List<string>();

			var map = new Dictionary<string, string>();
			if (!resourceView.Targets.Devices.Any(dev => dev.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera)))
				map["Camera"] = "Encoder";
			//---------------------------------------------------------
			if (DynLayoutTools.GetPlaceholderValue("gartevo") == "True")
			{
				var list = FileTools.ParseTextFile(Config.GetDeviceConfigPath() + "\\pgroups_map_for_gartevo.txt", '|', 2, true);
				foreach (var items in list)
				{
					if (!map.ContainsKey(items[0]))
						map.Add(items[0], items[1]);
				}
			}
			//---------------------------------------------------------

			m_preLoaderGroups?.Cancel();
			m_preLoaderGroups = new PageGroupPreLoader();

			if (pageGroups == null)
			{
				IEnumerable<ConfigXmlPage> pagesToCheck = configXml.ConfigXmlPages;

				foreach (var page in pagesToCheck)
				{
					if (map.TryGetValue(page.PageGroup, out var newPageGroup))
						page.PageGroup = newPageGroup;
				}

				if (!string.IsNullOrEmpty(PageFilter))
					pagesToCheck = pagesToCheck.Where(p => IsPageAllowed(p.AbsoluteCID, PageFilter));

				// A true return means values are still being fetched; pageGroups then stays null
				// so every group is allowed for now, and UpdatePageGroups sends the narrowed list
				// later.
				if (!m_preLoaderGroups.LoadMissingValues(ResourceView.Targets, ResourceView, pagesToCheck, () =>
					UpdatePageGroups(), this.Sync, 5000)
				)
					pageGroups = m_preLoaderGroups.PageGroups;
			}

			if (configXml.ConfigXmlPageGroups != null)
			{
				foreach (var groupCid in configXml.ConfigXmlPageGroups)
				{
					string group = groupCid;
					if (string.IsNullOrEmpty(group))
						continue;
					// Group ids get the same renames as the pages, so a renamed group still
					// matches its pages.
					if (map.ContainsKey(group))
						group = map[group];

					if (pageGroups == null || pageGroups.Contains(group))
					{
						string ids = group + "|" + Translator.Translate("pgroup", group);
						if (!ret.Contains(ids))
							ret.Add(ids);
					}
				}
			}
			//
			return ret;
		}
		//---------------------------------------------------------
		private bool IsPageAllowed(string pageAbsoluteCID, string filter)
		{
			// Null or empty filter allows all. A trailing asterisk means prefix match: "1.2*"
			// allows both "1.2.3" and "1.20". Otherwise the CID must equal the filter.
			if (string.IsNullOrEmpty(filter)) return true;
			if (filter.EndsWith("*")) return pageAbsoluteCID.StartsWith(filter.Substring(0, filter.Length - 1));
			return pageAbsoluteCID == filter;
		}
		//---------------------------------------------------------
		private void UpdatePageGroups()
		{
			// Skips the update when no group preload was ever started.
			if (m_preLoaderGroups == null) return;
			var allowedGroups = GetAllowedPageGroups(ConfigXml, ResourceView);
			groupMapChanged?.Invoke(allowedGroups);
		}
		//---------------------------------------------------------
		public List<string> SetConfigXml(ConfigXml configXml)
		{
			var ret = new List<string>();
			lock (m_pages)
			{

				ConfigXml = configXml;
				if (ConfigXml == null) return ret;

				ReloadAfterDeviceReset = false;

				RemoveTabPages();
				m_pages.Clear();

				//---------------------------------------------------------
				// get allowed device groups
				//---------------------------------------------------------
				ret = GetAllowedPageGroups(configXml, ResourceView);
				// The group of an earlier layout's page (e.g. an info message's) is dropped when no page of
				// this layout is in it; else it would match none of its pages.
				if (!configXml.ConfigXmlPages.Any(p => p.PageGroup == SelectedPageGroup))
					SelectedPageGroup = string.Empty;
				//---------------------------------------------------------
			}
			return ret;
		}
		//---------------------------------------------------------
		public virtual void RecreateTabPage(string[] absolutePageCID, Action continueWith = null)
		{
		}
		//---------------------------------------------------------
		protected virtual bool CreateTabPages(bool firstRequest = true)
		{
			bool foundValues = true;
			if (firstRequest)
			{
				m_preLoader?.Cancel();
				m_preLoader = new PreLoader();
				foundValues = !m_preLoader.LoadMissingValues(ResourceView.Targets, ResourceView, MatchingPages, CreateTabPagesContinue, this.Sync, 5000);
				if (foundValues)
					m_pages = new List<ConfigXmlPage>(m_preLoader.Pages);
			}
			return foundValues;
		}
		//---------------------------------------------------------
		private IEnumerable<ConfigXmlPage> MatchingPages
		{
			get
			{
				if (ConfigXml == null || ConfigXml.ConfigXmlPages == null) return Enumerable.Empty<ConfigXmlPage>();
				//---------------------------------------------------------
				if (!string.IsNullOrEmpty(PageFilter))
				{
					var activeOne = ConfigXml.ConfigXmlPages.FirstOrDefault(x => IsPageAllowed(x.AbsoluteCID, PageFilter));
					if (activeOne != null && SelectedPageGroup != activeOne.PageGroup)
						SelectedPageGroup = activeOne.PageGroup;
				}
				else
				if (!string.IsNullOrEmpty(SelectedPageAbsoluteCID))
				{
					var activeOne = ConfigXml.ConfigXmlPages.FirstOrDefault(x => x.AbsoluteCID == SelectedPageAbsoluteCID);
					if (activeOne != null && SelectedPageGroup != activeOne.PageGroup)
						SelectedPageGroup = activeOne.PageGroup;
				}
				return ConfigXml.ConfigXmlPages.Where(IsPageMatching);
			}
		}
		//---------------------------------------------------------
		private bool IsPageMatching(ConfigXmlPage page)
		{
			if (page == null) return false;
			// With a filter set but no group found for it, no page matches.
			if (!string.IsNullOrEmpty(PageFilter) && string.IsNullOrEmpty(SelectedPageGroup)) return false;
			// An empty group selects every page.
			if (string.IsNullOrEmpty(SelectedPageGroup)) return true;
			return SelectedPageGroup == page.PageGroup;
		}
		//---------------------------------------------------------
		private void CreateTabPagesContinue()
		{
			//---------------------------------------------------------
			m_pages.Clear();

			foreach (var configXmlPage in MatchingPages)
			{
				// check if page permitted
				//---------------------------------------------------------
				if (
				!DynLayoutTools.Permitted(configXmlPage.Attributes, ResourceView, DynLayoutTools.PermmitedLevels.Page) ||
					configXmlPage.ConfigXmlGroups.Count(group => DynLayoutTools.Permitted(group.Attributes, ResourceView, DynLayoutTools.PermmitedLevels.Other)) == 0
				)
					continue;
				//---------------------------------------------------------
				if (!m_pages.Contains(configXmlPage)) m_pages.Add(configXmlPage);
			}
			//---------------------------------------------------------

			//---------------------------------------------------------
			CreateTabPages(false);
			m_afterTabPagesCreated?.Invoke();
			// Cleared so a later preload completion does not select and activate again.
			m_afterTabPagesCreated = null;
			//---------------------------------------------------------
			m_preLoader = null;
		}
		//---------------------------------------------------------
		public virtual void EnableTabPage(string cid, bool status)
		{
		}
		//---------------------------------------------------------
		public virtual void RemoveTabPage(string cid)
		{
			try
			{
				if (m_pages.Count > 0)
				{
					//---------------------------------------------------------
					// remove page from pages
					//--------------------------------------------------------- 
					m_pages = m_pages.Where(p => p.AbsoluteCID != cid).ToList();
					//---------------------------------------------------------

				}
			}
			catch (Exception)
			{
				// ignore any error, because removal in this nasty "DWM safety" case should work very soon !!! 
			}

		}
		//---------------------------------------------------------
		public virtual void AddDynTabPage(ConfigXmlPage configXmlPage)
		{
			try
			{
				//---------------------------------------------------------
				// add page
				//--------------------------------------------------------- 
				if (!m_pages.Contains(configXmlPage))
					m_pages.Add(configXmlPage);
				//--------------------------------------------------------- 
			}
			catch (Exception)
			{
				// ignore any error, because adding a page again
				// should work very soon !!!! 
			}
		}
		//---------------------------------------------------------
		public void SaveDeviceSettings(bool nopAfterSave, Action<LogicDynTabPage> continueWith = null)
		{
			if (m_selectedPage != null)
				m_selectedPage.SaveValues(continueWith);
			else continueWith?.Invoke(null);
		}
		//---------------------------------------------------------
		public void Freeze(bool on, bool chceckChanges = true)
		{
			//---------------------------------------------------------
			// store new freeze state
			//---------------------------------------------------------
			bool reactivatePage = m_freeze && !on;
			//---------------------------------------------------------
			if ((on && !m_init && m_selectedPage != null) && chceckChanges)
			{
				// The ?. makes this a nullable bool; only a true result triggers the save.
				var changed = m_selectedPage?.CheckChangedValues(true);
				if (changed != null)
				{
					if (changed == true)
						m_selectedPage?.SaveValues(null);
				}
			}
			//---------------------------------------------------------
			// store new freeze state
			//---------------------------------------------------------
			m_freeze = on;
			//---------------------------------------------------------
			m_selectedPage?.Freeze(on);
			//---------------------------------------------------------

			//---------------------------------------------------------
			// activate page if freeze were before on
			//---------------------------------------------------------
			if (reactivatePage)
			{
				ActivatePage();
			}
			//---------------------------------------------------------
		}
		//---------------------------------------------------------
		public virtual void LockWindowUpdate()
		{
			m_windowUpdateLocked++;
		}
		//---------------------------------------------------------
		public virtual void UnLockWindowUpdate()
		{
			m_windowUpdateLocked--;
			if (m_windowUpdateLocked < 0)
				m_windowUpdateLocked = 0;
		}
		//---------------------------------------------------------
		public virtual void ReloadLayout(params string[] skip)
		{
			if (SelectedPage == null)
				return;

			m_preLoader?.Cancel();
			m_preLoader = new PreLoader();
			bool foundValues = !m_preLoader.LoadMissingValues(ResourceView.Targets, ResourceView, MatchingPages, () => ContinueReloadLayout(skip), this.Sync, 5000);

			if (!foundValues) return;
			ContinueReloadLayout(skip);
		}
		//---------------------------------------------------------
		private void ContinueReloadLayout(params string[] skip)
		{

			//---------------------------------------------------------
			// make new pages available
			//---------------------------------------------------------
			m_preLoader = null;

			//---------------------------------------------------------
			// check if pages should be hidden, or displayed 
			//---------------------------------------------------------
			List<ConfigXmlPage> addPages = new List<ConfigXmlPage>();
			List<string> hidePages = new List<string>();
			//-------------
			var devices = ResourceView.Targets.Devices.ToArrayList();
			var sceduled = new List<string>();

			foreach (ConfigXmlPage page in ConfigXml.ConfigXmlPages)
			{
				// skip page if it's not current group
				//---------------------------------------------------------
				if (page.PageGroup != SelectedPage.ConfigXmlPage.PageGroup)
					continue;
				//---------------------------------------------------------

				bool contains = m_pages.Count > 0 && m_pages.Count(p => p == page) > 0;

				// check permissions and add only the new OR hide only the existing ones
				// NEW OR EXISITNG 
				// 1) have to addd
				// 2) have to hide
				// ____________
				// 3) remove from list !!! 
				// default:
				bool add = true;
				bool hide = false;

				// p2 becomes true at the first permitted group that has a permitted child; the
				// later loops stop early.
				bool p1 = DynLayoutTools.Permitted(page.Attributes, devices, ResourceView, DynLayoutTools.PermmitedLevels.Page);
				bool p2 = false;
				if (p1)
				{
					foreach (var group in page.ConfigXmlGroups.Where(group => DynLayoutTools.Permitted(group.Attributes, devices, ResourceView, DynLayoutTools.PermmitedLevels.Other)))
					{
						bool empty = true;
						foreach (var child in group.ConfigXmlChildNodes)
						{
							if (DynLayoutTools.Permitted(child.Attributes, devices, ResourceView, DynLayoutTools.PermmitedLevels.Other))
							{
								empty = false;
								break;
							}
						}
						if (!empty)
						{
							p2 = true;
							break;
						}
					}
				}
				//
				if (p1 & p2)
				{
					// add only new
					if (contains) add = false;
					if (add)
						addPages.Add(page);
				}
				else
				{
					// hide if possible exsiting 
					if (contains)
						hide = true;
					//
					if (hide)
						hidePages.Add(page.AbsoluteCID);
				}

				// Only existing pages that are still permitted reach this point; e.g. an existing
				// page that lost permission has hide set and goes to hidePages instead.
				if (contains && !add && !hide)
				{
					sceduled.Add(page.AbsoluteCID);
				}
			}
			//---------------------------------------------------------
			// change pages which already exists 
			//---------------------------------------------------------
			var sceduled1 = sceduled.Where(x => !skip.Contains(x));
			if (sceduled1.Count() > 0)
				RecreateTabPage(sceduled1.ToArray());
			//---------------------------------------------------------
			// remove pages which should be not visible
			//---------------------------------------------------------
			foreach (var cid in hidePages)
				RemoveTabPage(cid);
			//---------------------------------------------------------
			// add bew pages
			//---------------------------------------------------------
			foreach (var cp in addPages)
				AddDynTabPage(cp);
			//---------------------------------------------------------
		}
		//---------------------------------------------------------
		public virtual void RemoveTabPages()
		{
			m_init = true;
			//---------------------------------------------------------
			ResetTabPages();
			//---------------------------------------------------------
			m_selectedIndex = 0;
			m_selectedPage = null;
			PrepareToRemoveTabPages();
			//---------------------------------------------------------
			m_init = false;
		}
		//---------------------------------------------------------
		protected void RemoveEventsHandlers(LogicDynTabPage dynTabPage)
		{
			dynTabPage.PrepareToRemove(this);
		}
		//---------------------------------------------------------
		protected virtual void PrepareToRemoveTabPages()
		{
		}
		//---------------------------------------------------------		
		public virtual void ResetTabPages()
		{

		}
		//---------------------------------------------------------
		public virtual void ClearValuesChanged()
		{
		}
		//---------------------------------------------------------
		public bool CheckChangedValues()
		{
			if (m_selectedPage != null)
				return m_selectedPage.CheckChangedValues(true);
			return false;
		}
		//---------------------------------------------------------
		public void CreateActivatePage(bool create = true, int index = 0)
		{

			//---------------------------------------------------------
			bool foundValues = true;
			if (create) foundValues = CreateTabPages();
			//---------------------------------------------------------
			if (foundValues)
			{
				SelectedIndex = index;
				ActivatePage();
			}
			else
			{
				m_afterTabPagesCreated = () =>
				{
					SelectedIndex = index;
					ActivatePage();
				};
			}
		}
		//---------------------------------------------------------
		protected void ContinueCreateActivateSelectedPage(bool found, int lastIndex)
		{
			//---------------------------------------------------------
			bool firstTime = true;
			int index = SelectedIndex;
			//---------------------------------------------------------
			if (found)
			{
				// activate the last selected page
				//---------------------------------------------------------
				if (index != lastIndex)
				{
					firstTime = false;
					SelectedIndex = lastIndex;
				}
			}
			else
			{
				// activate first page
				//---------------------------------------------------------
				if (index != 0)
				{
					firstTime = false;
					SelectedIndex = 0;
				}
			}
			//---------------------------------------------------------
			if (firstTime) ActivatePage();
			//---------------------------------------------------------
		}
		//---------------------------------------------------------
		protected virtual void ActivatePage()
		{
		}
		//---------------------------------------------------------
		public virtual void CreateActivateLastSelectedTabPage()
		{
		}
		//---------------------------------------------------------
		protected virtual LogicDynTabPage GetPageByAbsoluteCID(string name)
		{
			return null;
		}
		//---------------------------------------------------------
		protected virtual int GetPagesCount()
		{
			return 0;
		}
		//---------------------------------------------------------
		protected virtual void CompleteActivatePage()
		{
			if (m_selectedPage != null)
				m_selectedPage.Deactivate();
			m_selectedPage = CurrentSelectedTab;
			if (m_selectedPage != null)
			{
				SelectedPageAbsoluteCID = m_selectedPage.ConfigXmlPage.AbsoluteCID;
				m_selectedPage.Activate();
			}
			//---------------------------------------------------------------
			//
			pageActivated?.Invoke(SelectedPageAbsoluteCID);

		}
		//---------------------------------------------------------
		protected void SendTabIndexChanged(bool @null = false)
		{
		}
		//---------------------------------------------------------
		public virtual void SaveButtonEnabled(bool enabled)
		{
			if (IConfigView != null)
				IConfigView.SaveButtonEnabled(enabled);
		}
		//---------------------------------------------------------
		private void NetworkScanRcpPlusDevices_networkScanDone(IEnumerable<ConfigManager.Resources.Devices.IDevice> devices)
		{
			m_reloadAfterDeviceReset--;
			CheckIfAllTargetsAvailable();
		}
		//---------------------------------------------------------
		private void DeviceStatusChanged(ConfigManager.Resources.Devices.IDevice device, DeviceStatus status)
		{
			// Unknown states are ignored, as are events that arrive after the reload was turned
			// off.
			if (status == DeviceStatus.Unknown || !ReloadAfterDeviceReset) return;

			CheckIfAllTargetsAvailable();
		}

		//---------------------------------------------------------
		private void CheckIfAllTargetsAvailable()
		{
			if (ResourceView.Targets.Devices.All(d => d.StatusAvailable) || m_reloadAfterDeviceReset <= 0)
			{
				ReloadAfterDeviceReset = false;

				System.Timers.Timer reloadTimer = new System.Timers.Timer();
				reloadTimer.Interval = 3000d;
				if (ResourceView.Targets.Devices.Any(d => d.IsPTZCamera))
					reloadTimer.Interval *= 20.0; // 60s

				reloadTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
				reloadTimer.Elapsed += ReloadTimerEventProcessor;
				reloadTimer.Start();
			}
		}
		//---------------------------------------------------------
		protected void ReloadTimerEventProcessor(object sender, System.Timers.ElapsedEventArgs myEventArgs)
		{
			var tobj = sender as System.Timers.Timer;
			if (tobj == null) return;

			tobj.Elapsed -= ReloadTimerEventProcessor;
			tobj.Enabled = false;
			tobj.Stop();
			tobj.Dispose();

			if (!m_freeze && !m_shutdown)
				ResourceView.Reload();
		}
		//---------------------------------------------------------
		public void SelectGroup(string id)
		{
			m_selectedPageGroup = id;
			//
			SelectedPageAbsoluteCID = null;
			//
			LockWindowUpdate();
			//
			SendTabIndexChanged(true);
			//
			Action<LogicDynTabPage> createActivatePage = (p) =>
			{
				CreateActivatePage(true, 0);

				UnLockWindowUpdate();
			};
			//
			if (!m_init && m_selectedPage != null && m_selectedPage.CheckChangedValues(true))
				m_selectedPage.SaveValues(createActivatePage);
			else
				createActivatePage(m_selectedPage);
		}
		//---------------------------------------------------------
		protected void OnTabIndexChanged(object sender, EventArgs e)
		{
			if (m_init) return;
			//---------------------------------------------------------
			SendTabIndexChanged();
			//---------------------------------------------------------
			ActivatePage();
		}
		//--------------------------------------------------------- 
		public virtual void Shutdown()
		{
			if (m_shutdown) return;
			m_shutdown = true;
			//
			if (ReloadAfterDeviceReset)
				ReloadAfterDeviceReset = false;
			ResourceView = null;
			IConfigView = null;
			ConfigXml = null;
			InfoMessageItem = null;
			m_selectedPage = null;
			m_pages.Clear();
			m_pages = null;
		}
	}
}
