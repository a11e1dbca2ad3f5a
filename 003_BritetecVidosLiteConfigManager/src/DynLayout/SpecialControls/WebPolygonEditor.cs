/*
 * Web variant of the polygon editor that inherits all polygon handling from PolygonEditor. It adds
 * only constructors, a static XmlDocument shared by all instances, a translation helper and an XML
 * ancestor search.
 */
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class WebPolygonEditor : PolygonEditor
    {
        #region Private Members

        public static XmlDocument s_doc = new XmlDocument();

        #endregion

        #region Private Methods

        private static string tr(string text)
        {
            return Translator.Translate("PolygonEditor", text);
        }

        #endregion

        #region Public Methods

        public WebPolygonEditor(IDynControl parent)
        {
            m_parent = parent;
        }

        public WebPolygonEditor()
        {
        }

        private XmlNode GetParentByName(XmlNode target, string name)
        {
            // Returns target itself when its name matches and otherwise walks ParentNode upward,
            // returning null once it passes the root.
            if (target == null || target.Name == name)
                return target;
            return GetParentByName(target.ParentNode, name);
        }

        #endregion

        #region Event Handlers

        #endregion

        #region Properties Overrides

        #endregion
    }
}
