/*
 * Holds a set of polygons keyed by a byte id and delegates their persistence and most of their
 * properties to a PolygonParser. The parser is created lazily, on first use of the PolygonParser
 * property, from the mode, name and parent. So SetMode, SetName and the parent must be set before
 * that first access; later changes to the mode or name never reach the cached parser. Selection is
 * a plain index with -1 meaning none, and each change raises polygonSelectionChanged. Load, Save,
 * SetValue, Freeze and Cleanup forward to the parser, while SetProperty and GetValue answer some
 * keys locally and pass the rest on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Ixdalin.VideoSDK.Device;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using BRITETEC = Britetec.VidosLite.ConfigManager;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    // Base class for polygon editing, storing the polygons by their id
    // Supports: adding, removing and selecting polygons through a polygon parser
    public class PolygonEditor : Dictionary<byte, Polygon>
    {
        #region Private Members

        /// <summary>
        /// Stays Unknown until SetMode parses a name; only the value at the moment the parser is
        /// first created matters.
        /// </summary>
        protected PolygonEditor.Mode m_mode = PolygonEditor.Mode.Unknown;
        /// <summary>
        /// A profile of 0 means none is set; any nonzero profile is reapplied by the PolygonParser
        /// property on every access.
        /// </summary>
        protected byte m_profile;
        protected string m_name = string.Empty;
        protected PolygonParser m_parser;
        public const string PolygonKey = "Polygon";
        public const string PolygonEditorKey = "Polygons";
        public bool EditingPolygons = false;
        private int m_polygonIndex = -1;

        /// <summary>
        /// Default square spanning 0 to 8191 on both axes, copied by the forms editor when a
        /// polygon is added.
        /// </summary>
        protected static List<VertexUShort> defVeritices = new List<VertexUShort>
        {
            new VertexUShort(0, 0),
            new VertexUShort(8191, 0),
            new VertexUShort(8191, 8191),
            new VertexUShort(0, 8191),
        };

        /// <summary>
        /// Shared empty vertex list, handed to the parser to clear a polygon's shape.
        /// </summary>
        protected static List<VertexUShort> emptyVeritices = new List<VertexUShort>();

        public enum Mode : uint
        {
            PrivacyMask = 0,
            EncoderRegion = 1,
            ExposurePriority = 2,
            VcaMask = 3,
            VcaMaskP = 4,
            ReferenceImageMask = 5,
            VcaField = 6,
            VirtualMask = 7,
            ExposureArea = 8,
            FireMask = 9,
            AutoContrast = 10,
            Unknown
        }

        /// <summary>
        /// Raised only when SelectedPolygonIndex actually changes value.
        /// </summary>
        public event Action polygonSelectionChanged = null;

        #endregion

        #region Private Methods

        public static string tr(string text)
        {
            return Translator.Translate("PolygonEditor", text);
        }

        #endregion

        #region Public Methods

        public int SelectedPolygonIndex
        {
            get
            { 
                return m_polygonIndex; 
            }
            internal set
            { 
                // Assigning the current value again raises no event.
                if (m_polygonIndex != value)
                {
                    m_polygonIndex = value;
                    if (polygonSelectionChanged != null)
                        polygonSelectionChanged();
                }
            }
        }

        public virtual IDynControl Editor
        {
            set { }
        }

        internal PolygonParser PolygonParser
        {
            get
            {
                // The parser is created once; while GetParser returns null, the lookup is tried
                // again on every access.
                if (m_parser == null)
                    m_parser = PolygonParser.GetParser(m_mode, m_name, m_parent);
                // SetProperty is not the only path here: SetProfile is called on every get, not
                // just once, whenever a profile has been set.
                if (m_profile > 0 && m_parser != null)
                    m_parser.SetProfile(m_profile);
                return m_parser;
            }
        }

        internal IDynControl m_parent = null;

        // Polygon management methods
        
        // Clear all polygons
        public void Reset() 
        { 
            // Goes through the hiding Clear, so every polygon is removed from the parser and
            // disposed; the parser itself is then reset if one exists.
            this.Clear();
            if ((object)m_parser != null)
                m_parser.Reset();
        }

        // Get next available polygon ID
        public byte GetNextId() 
        { 
            // Scans ids 0 to MaxPolyCount-1 for the first missing or undefined entry. When every
            // slot is defined it still returns 0, the same result as when slot 0 is free.
            byte nextId = 0; 
            for (byte i=0;i<m_parser.MaxPolyCount;i++)
            {
                Polygon current;
                if (!this.TryGetValue(i, out current) || !current.IsDefined)
                {
                    nextId = i;
                    break;
                }
            }
            return nextId;
        }

        // Clear all polygons and dispose resources
        public new void Clear()
        {
            // This method hides Dictionary.Clear rather than overriding it. Code holding the
            // object as a Dictionary<byte, Polygon> therefore calls the base version and skips
            // parser removal and disposal. The selection is cleared first so it never points into
            // the emptied dictionary.
            SelectedPolygonIndex = -1;
            var parser = PolygonParser;
            foreach (var poly in this.Values)
            {
                if (parser != null)
                    parser.Remove(poly.Id, this);
                poly.Dispose(); 
            }
            base.Clear();
        }

        // Remove polygon by key with cleanup
        public new bool Remove(byte key)
        {
            // The polygon is disposed and removed from the parser before its entry is dropped. The
            // parser is told even when the key is absent, and the return value reflects only the
            // dictionary removal.
            if (this.ContainsKey(key))
                this[key].Dispose();

            var parser = PolygonParser;
            if (parser != null)
                parser.Remove(key, this);

            return base.Remove(key);
        }

        // Set polygon editing mode
        public void SetMode(string mode) 
        { 
            // For an unrecognised name, TryParse sets m_mode to its default, PrivacyMask, not
            // Unknown. Numeric text such as "3" also parses, giving VcaMask.
            PolygonEditor.Mode.TryParse<PolygonEditor.Mode>(mode, out m_mode);
        }

        // Set editor name identifier
        public void SetName(string name) 
        { 
            this.m_name = name;
        }

        // Set generic value
        public void SetValue(string id, object val, ValueOptions vo = null)
        {
            var parser = PolygonParser;
            if (parser == null)
                return;
            parser.SetValue(id, val);
        }

        // Load polygon data from device
        public int Load(IDevice device, ushort cam, Callback loaded) 
        { 
            var parser = PolygonParser;
            if (parser == null)
                return 0;
            // The parser is reset both before loading and before saving. The return is 1 when the
            // work was handed off and 0 when there is no parser; completion is reported through
            // the callback.
            parser.Reset();
            parser.Load(device, cam, loaded, this);
            return 1; 
        }

        // Save polygon data to device
        public int Save(IDevice device, ushort cam, Callback saved) 
        { 
            var parser = PolygonParser;
            if (parser == null)
                return 0;
            parser.Reset();
            parser.Save(device, cam, saved, this);
            return 1; 
        }

        // Set editor properties including profile and polygon properties
        public virtual void SetProperty(string name, string value)
        {
            int index = -1;
            if (name == "profile")
            {
                // A non-numeric profile is ignored, and numeric values are narrowed to a byte.
                if (Int32.TryParse(value, out index))
                    m_profile = (byte)index;
                return;
            }
            // Keys starting with "Polygon" are stored on the selected polygon, and that includes
            // PolygonEditorKey "Polygons". With nothing selected, they fall through to the parser.
            if (name.StartsWith(PolygonKey) && SelectedPolygon != null)
            {
                SelectedPolygon.Properties[name] = value;
                return;
            }
            var parser = PolygonParser;
            if (parser != null)
                parser.SetProperty(name, value);
        }

        // Generate polygon visual mapping for UI dropdown
        private StringBuilder GetPolygonsVM()
        {
            StringBuilder builder = new StringBuilder();
            string label = string.Empty;
            // If the mode has no label, label becomes null and the items read like "0= 1".
            PolygonParsers.Labels.TryGetValue(m_mode, out label);

            // With MaxPolyCount 2 the result is "-1=None|0=<label> 1|1=<label> 2": ids are
            // zero-based and the display numbers one-based.
            builder.Append(String.Format("{0}={1}", -1, tr("None")));
            var parser = PolygonParser;
            for (var i = 0; parser != null && i < parser.MaxPolyCount; i++)
            {
                if (builder.Length != 0)
                {
                    builder.Append('|');
                }

                builder.Append(String.Format("{0}={1} {2}", i, label, i + 1));
            }

            return builder;
        }

        // Retrieve editor property values
        // Supports: ActivePolygon, SingleSelectionMode, SingleSelectionModeVisible, VMPolygons, profile, GUIstring
        public virtual object GetValue(string key) 
        {
            string value = String.Empty;
            bool asDefault = false;
            if (key == "ActivePolygon")
            {
                // Returns the byte id when a polygon is selected but the index as a string
                // otherwise, so callers receive different types.
                if (SelectedPolygon != null)
                    return SelectedPolygon.Id;
                return SelectedPolygonIndex.ToString();
            }

            if (key == "SingleSelectionMode")
            {
                if (m_parser != null)
                    return m_parser.SingleSelectionMode.ToString();

                return false.ToString();
            }

            if (key == "SingleSelectionModeVisible")
            {
                // True when at least one polygon is defined or the parser is in single selection
                // mode. It reads m_parser directly, so only a parser that already exists is
                // consulted.
                bool haveOnlyOnePolygonDefined = this.Values.Count(x => x.IsDefined) > 0;
                if (m_parser != null)
                    return (haveOnlyOnePolygonDefined || m_parser.SingleSelectionMode).ToString();

                return haveOnlyOnePolygonDefined.ToString();
            }

            if ((key == "VMPolygons"))
            {
                StringBuilder builder = GetPolygonsVM();
                return builder.ToString();
            }


            if (key == "profile")
                return m_profile.ToString();

            // Prefixed keys are answered from the selected polygon only when it holds that key;
            // otherwise they go to the parser like any other key.
            if (asDefault || key.StartsWith(PolygonKey) && SelectedPolygon != null && SelectedPolygon.Properties.ContainsKey(key))
            {
                value = SelectedPolygon.Properties[key];
            }
            else
            {
                var parser = PolygonParser;
                if (key == "GUIstring")
                {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    // GUIstring joins the text of each stored polygon with ids 0 to
                    // MaxPolyCount-1, in id order, separated by spaces.
                    for (byte i = 0; parser != null && i < parser.MaxPolyCount; i++)
                    {                        
                        if (this.ContainsKey(i))
                        {
                            if (builder.Length != 0)
                            {
                                builder.Append(" ");
                            }
                            builder.AppendFormat(this[i].ToString());
                        }
                    }

                    return builder.ToString();
                }

                if (parser != null)
                    value = parser.GetProperty(key).ToString();
            }

            // A null or empty result is returned as an empty string.
            if (String.IsNullOrEmpty(value))
                value = String.Empty;

            return value; 
        }

        #endregion

        #region Event Handlers

        public void Freeze(bool on)
        {
            // Freeze and Cleanup forward to the parser when one can be obtained, and do nothing
            // otherwise.
            var parser = PolygonParser;
            if ((object)parser != null)
                parser.Freeze(on);
        }

        public void Cleanup()
        {
            var parser = PolygonParser;
            if ((object)parser != null)
                parser.Cleanup();
        }

        #endregion

        #region Properties Overrides

        protected bool IsPolygonSelected
        {
            get
            {
                return SelectedPolygonIndex >= 0;
            }
        }

        public Polygon SelectedPolygon
        {
            get
            { 
                if (!IsPolygonSelected)
                    return null;

                // The index is cast to a byte key; a missing entry gives null, just as no
                // selection does.
                if (this.ContainsKey((byte)SelectedPolygonIndex))
                    return this[(byte)SelectedPolygonIndex];

                return null;
            }
        }

        #endregion
    }

    #region Properties

    /// <summary>
    /// Key names accepted by SetProperty and GetValue across the editors. Note that Polygons here
    /// is "VMPolygons", not PolygonEditorKey.
    /// </summary>
    public class Properties
    {
        public const string PolygonColor = "PolygonColor";
        public const string PolygonEnabled = "PolygonEnabled";
        public const string PolygonMode = "PolygonMode";
        public const string PolygonExcluded = "PolygonExcluded";
        public const string PolygonShrink = "PolygonShrink";
        public const string PolygonScene = "PolygonScene";
        public const string PolygonZoomThreshold = "PolygonZoomThreshold";
        
        // Forms editor specific properties and methods
        public const string AddPossible = "AddPossible";
        public const string RemovePossible = "RemovePossible";
        public const string SetPossible = "SetPossible";
        public const string Add = "Add";
        public const string Remove = "Remove";
        public const string ActivePolygon = "ActivePolygon";
        public const string Polygons = "VMPolygons";

        public const string ImageQuery = "ImageQuery";
        public const string PolygonsRepresentation = "GUIstring";

        public const string SingleSelectionMode = "SingleSelectionMode";
        public const string SingleSelectionModeVisible = "SingleSelectionModeVisible";
        public const string profile = "profile";
        public const string ContrastZone = "ContrastZone";
    }

    #endregion
}
