using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager;

/// <summary>
/// There is no access modifier, so the interface is internal to its assembly.
/// </summary>
interface INavMenu
{
    int MaxWidth { get; }

    //States
    ExpandedState ExpandedState { get; }

    void ShowItems();

    void UpdateSize();

    //new for click events with focus
    Dictionary<string, ListItem> Items { get; }
}
