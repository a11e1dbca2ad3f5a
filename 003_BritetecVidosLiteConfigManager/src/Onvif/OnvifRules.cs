using System.Text;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// Generic rules for ONVIF-operations, supports most operations
    /// </summary>
    public class OnvifRules : IOnvifRules
    {
        /// <summary>
        /// Create XML-Data for POST, process generic attachment only
        /// Note: all supporting classes enables to overwrite this function !
        /// </summary>
        /// <param name="device"></param>
        /// <param name="onvifOperation"></param>
        /// <returns></returns>
        public virtual string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation onvifOperation)
        {
            return CreatePostXmlData(onvifOperation);
        }

        /// <summary>
        /// Create XMLNode from name and innerText
        /// </summary>
        /// <param name="name"></param>
        /// <param name="innerText"></param>
        /// <returns></returns>
        public static string CreateXmlNode(string name, string innerText)
        {
            // Name and text are joined as given; callers must escape the text, as
            // OnvifCreateRulesDevice does with SecurityElement.Escape.
            return "<" + name + ">" + innerText + "</" + name + ">";
        }

        /// <summary>
        /// Create XMLNode from name and innerText
        /// </summary>
        /// <param name="name"></param>
        /// <param name="attributes"></param>
        /// <param name="innerText"></param>
        /// <returns></returns>
        public static string CreateXmlNode(string name, string attributes, string innerText)
        {
            // An empty attribute string adds no space, e.g. ("a","","x") gives "<a>x</a>".
            return "<" + name + (attributes.Length > 0 ? " " + attributes : "") + ">" + innerText + "</" + name + ">";
        }

        /// <summary>
        /// Create XML-Data for POST, process attachment only
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        protected string CreatePostXmlData(OnvifDevice.OnvifOperation operation)
        {
            // With no attachment the raw Value of the first parameter is posted as-is; with no
            // parameters the body is empty.
            if (operation.Params.Count == 0 || operation.Params[0].Attachment == null)
                return (operation.Params.Count > 0 ? operation.Params[0].Value : "");

            // Handle attachments for operation 'SetAnalyticsConfiguration' and ‘set-Scene/Rule’ and ..
            if (operation.Params[0].Attachment is OnvifDevice.OnvifOperationAttachment)
            {
                var attachment = (OnvifDevice.OnvifOperationAttachment)operation.Params[0].Attachment;
                if (attachment.Count == 1)
                {
                    // Each item becomes an element with the service's namespace prefix, e.g.
                    // prefix "tt" and name "Foo" give "<tt:Foo>value</tt:Foo>"; values are not
                    // escaped.
                    return CreateXmlNode(OnvifServiceCollection.GetPrefix(operation.Service) + ":" + attachment[0].Name, attachment[0].Value);
                }
                else if (attachment.Count > 1)
                {
                    StringBuilder retVal = new StringBuilder();
                    foreach (StringPairObject item in attachment)
                        retVal.Append(CreateXmlNode(OnvifServiceCollection.GetPrefix(operation.Service) + ":" + item.Name, item.Value));
                    return retVal.ToString();
                }
            }
            // Attachments of other types, or empty ones, produce an empty body.
            return "";
        }
    }
}
