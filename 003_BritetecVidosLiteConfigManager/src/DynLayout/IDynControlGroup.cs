namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// A dynamic control that holds other dynamic controls (group box, tab page contents, special
    /// controls with slaves).
    /// </summary>
    public interface IDynControlGroup : IDynControl, IControlGroup
    {
    }

    /// <summary>
    /// Marks button controls: the page treats their value change as a button press.
    /// </summary>
    public interface IDynButton : IDynControl
    {
    }

    /// <summary>
    /// A control that can show that the selected devices hold different values.
    /// </summary>
    public interface IMultipleValueFlag
    {
        bool MultipleValue { set; }
    }

    /// <summary>
    /// A text control whose text goes through RenderableTextInputLogic.
    /// </summary>
    public interface IRenderableControl
    {
    }
}
