/*
 * Parses a slash-separated path into a list of `XPathItem`s, each holding a node type and an
 * optional ID. Each segment's name is looked up in `SCUtils.NodeTypesByNames`. Node types that
 * have an ID attribute in `SCUtils.IDAttributes` need a `[@attr=value]` filter naming that
 * attribute, and other types must have no filter. The finished list is accepted only if it starts
 * at the system node and each item may have the previous one as parent. An optional mode stops at
 * the first unknown name and returns the rest of the path as a postfix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.SystemData.SQL
{
    class XPathItem
    {
        /// <summary>
        /// The node type parsed from the segment name.
        /// </summary>
        public SCNodeType Node;
        /// <summary>
        /// The ID value from the segment's filter with quotes removed, or null for node types
        /// without an ID attribute.
        /// </summary>
        public string ID;
        internal static bool TryDecompose(string path, out IEnumerable<XPathItem> pathItems)
        {
            // The strict form: an unknown name anywhere fails the whole path.
            return TryDecompose(path, out pathItems, out _);
        }

        /// <summary>
        /// A path is valid only if it starts at the system node and each item's node type lists the
        /// previous item's type as a parent. An empty list is not valid.
        /// </summary>
        private static Boolean ValidateOrder(List<XPathItem> localItems)
        {
            // On an empty list `FirstOrDefault` gives null, which is not `system`, so the path is
            // invalid.
            Boolean valid = localItems.FirstOrDefault()?.Node == SCNodeType.system;
            // Walks from the last item back to the second, checking each item against the one
            // before it.
            for (int i = localItems.Count - 1; i > 0 && valid; i--)
            {
                if (SCUtils.ParentsMap.GetNodeType(localItems[i].Node, out _) == 0)
                {
                    valid = false; break;
                }

                if (!SCUtils.ParentsMap.HasParent(localItems[i].Node, localItems[i - 1].Node))
                {
                    valid = false; break;
                }
            }

            return valid;
        }


        /// <summary>
        /// With `allowStringPostfix`, the first unknown segment and everything after it are joined
        /// into `postfix` with '/'. The items before it must still form a valid order.
        /// </summary>
        internal static bool TryDecompose(string path, out IEnumerable<XPathItem> pathItems, out string postfix, bool allowStringPostfix=false)
        {
            pathItems = Enumerable.Empty<XPathItem>();
            postfix = String.Empty;
            List<XPathItem> localItems = new List<XPathItem>();

            // Empty entries are removed, so leading, trailing or doubled slashes are ignored:
            // "/system//" parses like "system".
            string[] items = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < items.Length; i++)
            {
                XPathItem item = new XPathItem();
                string attribute = null;
                string type = items[i];
                // Only the first '[' and first ']' are used; text after the ']' is ignored.
                if (items[i].IndexOf('[') != -1)
                {
                    int indexOfClose = items[i].IndexOf(']');
                    if (indexOfClose == -1)
                    {
                        return false;
                    }
                    // For "A[@k='v']", this gives "@k='v'", then "k='v'" once the '@' is dropped,
                    // and the type "A".
                    attribute = items[i].Substring(items[i].IndexOf('[') + 1, indexOfClose - items[i].IndexOf('[') - 1);
                    if (!attribute.StartsWith("@"))
                    {
                        return false;
                    }
                    attribute = attribute.Substring(1);
                    type = items[i].Substring(0, items[i].IndexOf('['));
                }
                if (!SCUtils.NodeTypesByNames.TryGetValue(type, out SCNodeType nodeType))
                {
                    if(allowStringPostfix)
                    {
                        postfix = String.Join("/", items.Skip(i));
                        break;
                    }
                    else return false;
                }
                item.Node = nodeType;

                if (SCUtils.IDAttributes.TryGetValue(nodeType, out String IDAttribute) && !String.IsNullOrEmpty(IDAttribute))
                {
                    if (attribute == null)
                    {
                        return false;
                    }
                    // Splitting on '=' means a value that contains '=' gives more than two parts
                    // and fails the path.
                    string[] anAttribute = attribute.Split(new char[] { '=' });
                    if (anAttribute.Length != 2)
                    {
                        return false;
                    }
                    if (anAttribute[0] != IDAttribute)
                    {
                        return false;
                    }
                    // An empty value such as "[@k=]" makes First() throw InvalidOperationException
                    // instead of returning false.
                    if ((anAttribute[1].First() == '\'' && anAttribute[1].Last() == '\'') || (anAttribute[1].First() == '"' && anAttribute[1].Last() == '"'))
                    {
                        // Matching single or double quotes are removed: "'v'" becomes "v";
                        // mismatched quotes are kept as part of the value.
                        anAttribute[1] = anAttribute[1].Substring(1, anAttribute[1].Length - 2);
                    }

                    attribute = anAttribute[1];
                }
                else if (attribute != null)
                {
                    // A filter on a node type that has no ID attribute fails the path.
                    return false;
                }

                item.ID = attribute;
                localItems.Add(item);
            }


            // On any failure `pathItems` stays empty, but `postfix` may already be set if the
            // postfix branch was taken.
            if (ValidateOrder(localItems))
            {
                pathItems = localItems;
                return true;
            }
            else return false;
        }
    }
}
