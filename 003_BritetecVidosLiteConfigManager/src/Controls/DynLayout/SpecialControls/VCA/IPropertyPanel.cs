/*
 * A property panel exposes its window handle and raises configuration and selection events.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    // used for VCA EditorPanel
    public interface IPropertyPanel
    {
        event ConfigChanged configurationChanged;
        event SelectionChanged selectionChanged;

        IntPtr Handle { get; }
    }
}
