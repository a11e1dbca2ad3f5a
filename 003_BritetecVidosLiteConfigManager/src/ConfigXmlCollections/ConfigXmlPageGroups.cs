/*
 * A list of page-group names; the second constructor copies the given sequence into a new list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlPageGroups : List<string>
    {
        public ConfigXmlPageGroups()
        {
        }

        public ConfigXmlPageGroups(IEnumerable<string> a)
            : base(new List<string>(a))
        {
            
        }
    }
}
