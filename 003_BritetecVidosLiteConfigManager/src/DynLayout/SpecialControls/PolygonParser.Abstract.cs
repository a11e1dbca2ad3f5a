/*
 * Abstract base for parsers that move polygons between a device and a PolygonEditor, with one
 * subclass per editor mode. GetParser builds an instance from the factory registered for a mode in
 * PolygonParsers.Parsers, then gives it a name and a parent control. CheckIO compares the m_toDo,
 * m_finished and m_error counters and calls the stored finished callback once on the parent
 * control's Sync object, then clears the counters and the callback. Named string properties are
 * kept in a dictionary, and each set raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public abstract class PolygonParser : INotifyPropertyChanged
    {
        public abstract PolygonEditor.Mode Mode { get; }

        protected string m_name = "";
        protected bool m_keepIndex = true;
        protected byte m_maxNodes = 5;// Max nodes we permit for each polygon
        protected byte m_maxPolyCount = 4;    // Max number of polygons (we permit max 4).

        public virtual bool Enabled { get; protected set; } = true;

        protected IDevice m_device;
        protected ushort camera;
        protected PolygonEditor m_editor;
        protected IDynControl m_control;
        protected byte m_profile;
        protected Callback finished;
        protected int m_toDo;
        protected int m_finished;
        protected int m_error;
        protected PropertyDict m_propDict = new PropertyDict();
        protected bool m_rectMode;
        protected bool m_singleSelectionMode;
        protected bool m_convexOnly;
        protected byte m_blurPixLevel;

        public abstract IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes { get; }
        public Func<string, string> ModeFromUint;
        public Func<string, string> ModeToUint;
        public abstract string SupportedModes { get; }

        protected PolygonParser() { }

        protected abstract void Resp(string id, object val, ValueOptions vo);

        public abstract void Load(IDevice device, ushort cameraLine, Callback loaded, PolygonEditor editor);

        public abstract void Save(IDevice device, ushort cameraLine, Callback saved, PolygonEditor editor);

        public abstract void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor);

        protected abstract byte[] ToByteArray(Polygon polygon);

        protected abstract Polygon CreatePolygon(byte[] arr, ref int start);
        
        public event PropertyChangedEventHandler PropertyChanged;

        public bool SingleSelectionMode { get => m_singleSelectionMode; }

        public bool KeepIndex { get => m_keepIndex; }

        public bool RectMode { get => m_rectMode; }

        public bool ConvexOnly { get => m_convexOnly; }

        public virtual byte MaxNodes { get => m_maxNodes; }

        public byte MaxPolyCount { get => m_maxPolyCount; }

        public string Label 
        {
            get
            {
                var label = string.Empty;
                // TryGetValue sets the out value to null when the mode has no label, so the empty
                // string is restored to keep Label from returning null.
                if(!PolygonParsers.Labels.TryGetValue(Mode, out label))
                {
                    label = string.Empty;
                }
                return label;
            }
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {

        }

        public virtual object GetProperty(string name)
        {
            string prop = string.Empty;
            // A missing name leaves prop null, and a stored null stays null, so the coalesce below
            // returns an empty string in both cases.
            m_propDict.TryGetValue(name, out prop);
            return prop ?? string.Empty;
        }

        protected virtual void Init() { }

        public virtual void Cleanup() { }

        public virtual void Freeze(bool on) { }

        public virtual void SetProperty(string name, string value)
        {
            // The indexer adds a new name or overwrites an old one, and the event fires even when
            // the value is unchanged.
            m_propDict[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected virtual StatusInfo GetErrorReason()
        {
            return null;
        }

        public static PolygonParser GetParser(PolygonEditor.Mode mode, string name, IDynControl control)
        {
            PolygonParser parser = null;
            Func<PolygonParser> func = null;
            // The result is null when the mode has no factory or its factory is null, so callers
            // must check it before use.
            if (PolygonParsers.Parsers.TryGetValue(mode, out func) && func != null)
            {
                parser = func();
            }
            // Name and parent are set only here, so parsers built this way have m_control ready
            // for GetValueOptions and CheckIO.
            parser?.SetName(name);
            parser?.SetParent(control);
            return parser;
        }

        protected void CheckIO()
        {
            // Without a pending callback there is nothing to report, which also ignores replies
            // that arrive after a result was sent.
            if (null == finished)
            {
                return;
            }

            // The code reports when all requests have finished cleanly, or as soon as any error
            // has been counted. For example, with m_toDo 3, m_finished 1 and m_error 1 it reports
            // failure at once. With all three at 0 it reports success.
            if (m_finished == m_toDo && 0 == m_error || 0 < m_error)
            {
                bool success = m_finished == m_toDo && 0 == m_error;
                // The callback gets the success flag and GetErrorReason, which is null unless a
                // subclass overrides it.
                m_control.Info.IDynParentControl.Sync.BeginInvoke(finished, new object[] { success, GetErrorReason() });
                Reset();
                // Clearing the callback after Reset makes the result be delivered only once per
                // Load or Save.
                finished = null;
            }
        }

        private void SetName(string name)
        {
            m_name = name;
        }

        private void SetParent(IDynControl control)
        {
            m_control = control;
        }

        public void SetProfile(byte profile)
        {
            m_profile = profile;
        }

        public void Reset()
        {
            m_finished = 0;
            m_toDo = 0;
            m_error = 0;
        }

        protected ValueOptions GetValueOptions(object tag = null)
        {
            // The editor's parent is preferred for building value options, and m_control is used
            // otherwise. In both cases Resp is handed over as the handler for replies.
            if (null != m_editor &&
                null != m_editor.m_parent)
            {
                return m_editor.m_parent.GetValueOptions(Resp, tag);
            }
            else
            {
                return m_control.GetValueOptions(Resp, tag);
            }
        }

        public virtual void SetValue(string id, object val, ValueOptions vo = null)
        { }

        public void Remove(byte id, PolygonEditor editor)
        {
            if (null != editor && null != editor[id])
            {
                // This only detaches the change handler. The polygon itself is not removed from
                // the editor here.
                editor[id].PropertyChanged -= OnPropertyChanged;
            }
        }

        public virtual void PolygonChanged()
        { }

        /// <summary>
        /// Pairs the name shown in the GUI with a web class name for each mode listed by Modes.
        /// </summary>
        public class ModeDescriptor
        {
            public string GUIName = string.Empty;
            public string WebClassName = string.Empty;

            public ModeDescriptor(string gui, string web)
            {
                GUIName = gui;
                WebClassName = web;
            }
        }
    }
}
