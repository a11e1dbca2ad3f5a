// Stand-in for the DevComponents namespaces that 003 imports but takes no members from (Editors, Collections, Layout, Metro, SuperGrid, Instrumentation), and the types it only names (SuperTabStrip, GridViewDefinition, ButtonItem, ComboBoxItem).
namespace DevComponents.DotNetBar
{
    public class SuperTabStrip : System.Windows.Forms.Control
    {
    }

    public class ButtonItem
    {
    }

    public class ComboBoxItem
    {
    }
}

namespace DevComponents.DotNetBar.SuperGrid
{
    public class GridViewDefinition
    {
    }
}

namespace DevComponents.Editors
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevComponents.Collections
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevComponents.DotNetBar.Layout
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevComponents.DotNetBar.Metro
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevComponents.Instrumentation
{
    internal static class NamespaceMarker
    {
    }
}
