/*
 * Schema item kinds: Simple, which is the zero default, Complex and Add.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public enum OnvifSchemaItemTypeEn
    {
        Simple,
        Complex,
        Add
    }
}
