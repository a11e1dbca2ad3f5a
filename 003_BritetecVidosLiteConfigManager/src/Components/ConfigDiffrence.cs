/*
 * Compares two settings snapshots keyed by absolute CID strings and returns one entry for each
 * setting whose value differs, labelled with a readable path such as "Page > Group > Control".
 * Compare looks up the device's config XML by its hardware/software key and uses an empty
 * ConfigXml when there is no key, no collection or no match. It then walks revision A, skips
 * ignored CIDs, and records a difference when both revisions hold the key with different text. A
 * key from A that is absent in B only sets missingValues. The constructor derives the labels from
 * the config element, its page and its parent, and falls back to the CID path itself.
 */
using DevComponents.AdvTree;
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;

namespace Britetec.VidosLite.ConfigManager.Components
{
    public class ConfigDiffrence
    {
        /// <summary>
        /// Looks the text up under the "ConfigDiffrence" context, so every label of this class
        /// shares one translation section.
        /// </summary>
        private static String tr(String text)
        {
            return Translator.Translate("ConfigDiffrence", text);
        }

        /// <summary>
        /// Resolved once, when the class is first used, because it is a static initializer.
        /// </summary>
        private static string NotExistingInRevision = tr("Not existing in {0}");
        /// <summary>
        /// Matching is by equality or suffix: a key like "/Dev/DateTime/DateTime/Time" ends with
        /// the first entry and is skipped, and any key ending in "CurrentBrightness" is skipped
        /// whatever its prefix.
        /// </summary>
        private static string[] IgnoreAbsoluteCIDs = {   "/DateTime/DateTime/Time",
                                                    "/DateTime/DateTime/Date",
                                                    "CurrentBrightness"
                                                };
        /// <summary>
        /// The label fields start empty, so when no page or parent is found they stay empty and the
        /// prefix steps at the end of the constructor skip them.
        /// </summary>
        public string PageGroupName = String.Empty;
        public string PageAbsoluteCID = String.Empty;
        public string GroupAbsoluteCID = String.Empty;
        /// <summary>
        /// The CID key this difference belongs to, as it appears in both snapshots.
        /// </summary>
        public string AbosluteCID = String.Empty;
        public string PageName = String.Empty;
        public string GroupName = String.Empty;
        public string Name = String.Empty;
        /// <summary>
        /// Raw setting text taken from revision A and revision B, not converted or translated.
        /// </summary>
        public string ValueRevA = String.Empty;
        public string ValueRevB = String.Empty;

        /// <summary>
        /// config may be null, in which case only the CID fallback produces the name.
        /// </summary>
        public ConfigDiffrence(ConfigXml config,
                            IDevice device,
                            string absoluteCID,
                            string valRevisionA,
                            string valRevisionB)
        {
            AbosluteCID = absoluteCID;
            ValueRevA = valRevisionA;
            ValueRevB = valRevisionB;

            // Page, worksheet, control names
            if (config != null)
            {
                // When the CID matches several elements, only the first one supplies the labels.
                var node = config.GetElement(AbosluteCID).FirstOrDefault();
                if (node != null)
                {
                    // Page of the control
                    if (node.Page != null)
                    {
                        PageName = node.Page.Name;
                        PageAbsoluteCID = node.Page.AbsoluteCID;
                        PageGroupName = node.Page.PageGroup;
                    }

                    // The control label is computed with the device, so it can depend on the
                    // device the snapshot came from.
                    Name = GridViewTree.GetLabel(node, config, null, device);

                    // Worksheet of the control
                    if (node.Parent != null)
                    {
                        GroupName = GridViewTree.GetLabel(node.Parent, config, null, device);
                        GroupAbsoluteCID = node.Parent.AbsoluteCID;
                    }
                }
            }

            // Fallback when no label was found: for "/Video/.hidden/Brightness" Split gives "",
            // "Video", ".hidden", "Brightness"; Skip(1) drops the empty leading part and the
            // dot-prefixed part is removed, giving "Video > Brightness".
            if (String.IsNullOrEmpty(Name))
            {
                Name = string.Join(" > ",
                                    AbosluteCID.Split('/')
                                        .Skip(1)
                                        .Where(x => !x.StartsWith("."))
                                        .ToArray());
            }

            // The group is prepended before the page so the final text reads "Page > Group >
            // Control"; names starting with "." are kept out of the path.
            if (GroupName.Length > 0 &&
                !GroupName.StartsWith("."))
            {
                Name = GroupName + " > " + Name;
            }

            if (PageName.Length > 0 &&
                !PageName.StartsWith("."))
            {
                Name = PageName + " > " + Name;
            }
        }

        /// <summary>
        /// Compares two revisions
        /// </summary>
        /// <returns>the list of differing settings</returns>
        static public List<ConfigDiffrence> Compare(IDevice device,
                                                    SettingsSnap settingsRevA, SettingsSnap settingsRevB,
                                                    string nameRevA, string nameRevB, out bool missingValues)
        {
            // Stays false unless at least one non-ignored key of revision A is absent from
            // revision B.
            missingValues = false;

            var diffs = new List<ConfigDiffrence>();

            string hwKey = device.GetHwSwKey();
            ConfigXml config = null;
            var configCollection = ConfigXmlCollectionFactory.ConfigXmlCollection;
            // An empty hardware/software key skips the lookup entirely and goes straight to the
            // empty config.
            if (hwKey.Length > 0 &&
                configCollection != null)
            {
                config = configCollection.GetConfigXml(hwKey);
            }

            // Gives the constructor a non-null config, so Compare still runs for devices without a
            // known config.
            if (config == null)
            {
                config = new ConfigXml();
            }

            // Copy of revision B from which the loop below removes the matched keys, so the
            // snapshot itself (kept by its restore point) stays whole for the next comparison.
            ConfigDict<string, string> otherDictCopy = new ConfigDict<string, string>(settingsRevB);
            foreach (KeyValuePair<string, string> entryRevisionA in settingsRevA)
            {
                bool ignoreCID = false;
                // Same ignore rule as the list above: exact match or suffix match ends the search
                // at the first hit.
                foreach (var ignoreCIDs in IgnoreAbsoluteCIDs)
                {
                    if (ignoreCIDs == entryRevisionA.Key ||
                        entryRevisionA.Key.EndsWith(ignoreCIDs))
                    {
                        ignoreCID = true;
                        break;
                    }
                }

                if (ignoreCID)
                {
                     continue;
                }

                string valueRevisionB = null;
                // Values are compared as strings by content, so "1" and "01" are reported as a
                // difference.
                if (settingsRevB.TryGetValue(entryRevisionA.Key, out valueRevisionB) == true)
                {
                    if (valueRevisionB != entryRevisionA.Value)
                    {
                        diffs.Add(new ConfigDiffrence(config,
                                                    device,
                                                    entryRevisionA.Key, 
                                                    entryRevisionA.Value, 
                                                    valueRevisionB));
                    }

                    // Removed whether or not the values differ, so the copy ends up holding only
                    // keys that revision A lacks.
                    otherDictCopy.Remove(entryRevisionA.Key);
                }
                else
                {
                    // No entry is produced for a key that revision B lacks; the caller learns of
                    // it only through the flag.
                    missingValues = true;;
                }
            }
            foreach (KeyValuePair<string, string> entryRevisionB in otherDictCopy)
            {
                bool ignoreCID = false;
                foreach (var ignoreCIDs in IgnoreAbsoluteCIDs)
                {
                    if (ignoreCIDs == entryRevisionB.Key ||
                        entryRevisionB.Key.EndsWith(ignoreCIDs))
                    {
                        ignoreCID = true;
                        break;
                    }
                }

                if (ignoreCID)
                {
                    continue;
                }

                if (settingsRevA.ContainsKey(entryRevisionB.Key))
                {
                    continue;
                }
            }

            // Entries appear in the enumeration order of revision A.
            return diffs;
        }
    }
}
