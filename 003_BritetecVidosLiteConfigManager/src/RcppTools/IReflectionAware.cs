namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Marks a class whose public members are read by reflection (value views, expression
    /// solvers, autocomplete).
    /// </summary>
    public interface IReflectionAware
    {
    }
}
