/*
 * Device-service rule for Create operations that builds a tds:User element for CreateUsers only.
 * Any other operation name returns an empty string, so the caller falls back to the generic rules.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    internal class OnvifCreateRulesDevice : OnvifRules
    {
        public override string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation operation)
        {
            string operationName = operation.Name;

            if (operationName == "CreateUsers")
                return CreatePostXmlDataUsers(device, operation);

            return "";
        }

        private string CreatePostXmlDataUsers(OnvifDevice device, OnvifDevice.OnvifOperation operation)
        {
            // Expects the first parameter's Attachment to be a Dictionary<string,string> with
            // Username, Password and UserLevel keys; another attachment type or a missing key
            // throws.
            if (operation.Params.Count == 0 || operation.Params[0].Attachment == null)
                return "";

            Dictionary<string, string> attachment = (Dictionary<string, string>)operation.Params[0].Attachment;

            if (attachment == null)
                return "";

            StringBuilder retVal = new StringBuilder();

            retVal.Append("<tds:User>");
            retVal.Append(CreateXmlNode("tt:Username", SecurityElement.Escape(attachment["Username"])));
            var password = attachment["Password"];

            // An empty password leaves out the tt:Password element. Values are XML-escaped, so a
            // username a&b is written as a&amp;b.
            if (password.Length > 0)
                retVal.Append(CreateXmlNode("tt:Password", SecurityElement.Escape(password)));
            retVal.Append(CreateXmlNode("tt:UserLevel", SecurityElement.Escape(attachment["UserLevel"])));
            retVal.Append("</tds:User>");

            return retVal.ToString();
        }
    }
}
