/*
 * Loads the configuration values that are missing from the device caches for one dynamic tab page.
 * LoadMissingValues does its work only on the first call per instance. It calls
 * GetMissingValuesByDevice, which listens to each target device's cache-miss event while the
 * page's permission checks run and sorts the reported commands by protocol and device. It then
 * records how many reads each device still owes and starts one forwarder load task per device for
 * its RCP+ commands and one BiCom read per symbol, and each answer is reported through
 * ValueForwarderDoneRead.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
  public class PagePreLoader : PreLoader
  {
    /// <summary>
    /// Cleared on the first LoadMissingValues call, so every later call returns false without
    /// loading anything.
    /// </summary>
    public bool first = true;

    private void GetMissingValuesByDevice(LogicDynTabPage page,
                                  Dictionary<IDevice, List<string>> rcppDict,
                                  Dictionary<IDevice, List<string>> bicomDict)
    {
      VisiblePages.Clear();

      // Count the missing values in the cache
      int cacheMissingCount = 0;
      // Counts every miss, but only commands prefixed "rcpp:" or "bicom:" are collected, and each
      // command is kept once per device, so a repeated miss only raises the count.
      Action<IDevice, string> valueMissingInCacheHandler = (IDevice d, string cmd) =>
      {
        List<string> targetList = null;

        cacheMissingCount++;

        if (cmd.StartsWith("rcpp:"))
        {
          if (!rcppDict.TryGetValue(d, out targetList))
          {
            targetList = new List<string>();
            rcppDict.Add(d, targetList);
          }
          if (!targetList.Contains(cmd))
          {
            targetList.Add(cmd);
            return;
          }
        }
        else if (cmd.StartsWith("bicom:"))
        {
          if (!bicomDict.TryGetValue(d, out targetList))
          {
            targetList = new List<string>();
            bicomDict.Add(d, targetList);
          }
          if (!targetList.Contains(cmd))
          {
            targetList.Add(cmd);
            return;
          }
        }
      };

      // Capture the missing value calls by attacheing to the devices.
      foreach (IDevice d in page.IResourceView.Targets.Devices)
      {
        // The handler is attached only around the permission checks below, so just the misses
        // raised during them are collected.
        d.valueMissingInCache += valueMissingInCacheHandler;
      }

      foreach (ConfigXmlGroup cfgGroup in page.ConfigXmlPage.ConfigXmlGroups)
      {
        // Once any miss has been counted, the nodes of every later group are checked too, even
        // when that group itself is not permitted.
        if (DynLayoutTools.Permitted(cfgGroup.Attributes, page.DevicesArrayList, page.IResourceView, DynLayoutTools.PermmitedLevels.Other)
          || cacheMissingCount > 0
          )
        {
          foreach (ConfigXmlNode node in cfgGroup.ConfigXmlChildNodes)
          {
            DynLayoutTools.Permitted(node.Attributes, page.DevicesArrayList, page.IResourceView, DynLayoutTools.PermmitedLevels.Other, (IDynControl)null);
          }
        }
      }

      // Detach the missing value calls.
      foreach (IDevice d in page.IResourceView.Targets.Devices)
      {
        // Removing the same delegate instance detaches exactly the handler added above.
        d.valueMissingInCache -= valueMissingInCacheHandler;
      }
    }

    /// <summary>
    /// Get all missing values an load them over the network.
    /// </summary>
    /// <param name="page">The page where the configuations value controls lives.</param>
    /// <param name="continueWith">The method to invoke when done</param>
    /// <returns>True if values are being loaded.</returns>
    public bool LoadMissingValues(LogicDynTabPage page, Action continueWith)
    {
      if (!first)
      {
        return false;
      }
      first = false;

      m_continueWith = continueWith;

      List<IDevice> deviceList = new List<IDevice>();

      foreach (IDevice dev in page.IResourceView.Targets.Devices)
      {
        // A device without capabilities counts as having zero video inputs.
        uint videoInputCount = (uint)(dev.Capabilities?.VideoInputCount ?? 0);
        if (videoInputCount != 0 &&
            dev.Status == DeviceStatus.Authenticated)
        {
          deviceList.Add(dev);
        }
      }
      {
        Dictionary<IDevice, List<string>> rcppDict = new Dictionary<IDevice, List<string>>();
        Dictionary<IDevice, List<string>> bicomDict = new Dictionary<IDevice, List<string>>();
        GetMissingValuesByDevice(page, rcppDict, bicomDict);

        // Devices needing either kind of read are merged into one list without duplicates.
        m_toBeLoaded = rcppDict.Keys.ToList();
        foreach (var v in bicomDict.Keys)
        {
          if (!m_toBeLoaded.Contains(v))
          {
            m_toBeLoaded.Add(v);
          }
        }

        // All RCP+ commands of a device go out in one load task and count as one read, while each
        // BiCom symbol counts on its own; a device with three RCP+ commands and two BiCom symbols
        // expects 1 + 2 = 3 completions.
        m_pendingReads = m_toBeLoaded.ToDictionary(d => d,
          d => (rcppDict.ContainsKey(d) ? 1 : 0) + (bicomDict.ContainsKey(d) ? bicomDict[d].Count : 0));

        // Used as the timeout of each forwarded value.
        int timeout = 500;
        foreach (var v in rcppDict)
        {
          var vals = v.Value.Select(command => new ForwarderValue(
            RcpPlusValue.GetOpCode(command),
            (int)(RcpPlusValue.GetRcppNumDescr(command)),
            1,
            timeout,
            0)).ToList();

          var t = new ValueForwarderLoadTask(v.Key, vals, ValueForwarderDoneRead, page.Sync);
        }

        if (bicomDict.Count() > 0)
        {
          foreach (var bicv in bicomDict)
          {
            foreach (var sym in bicv.Value)
            {
              // Each symbol is read separately, and the options route its answer to
              // OnValueResponse.
              bicv.Key.ReadBiComValue(sym,
                new ValueOptions(page.Sync, OnValueResponse, sym));
            }
          }
        }
        // return true if we are waiting for loading any values.
        return rcppDict.Count() > 0 || bicomDict.Count() > 0;
      }
    }

    private void OnValueResponse(string id, object val, ValueOptions vo)
    {
      // The returned value is ignored; the device is reported as done, with no value, once all its reads have answered.
      ValueForwarderDoneRead(vo.Device, null);
    }
  }
}
