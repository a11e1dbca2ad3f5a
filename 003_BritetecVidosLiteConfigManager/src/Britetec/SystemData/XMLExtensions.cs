/*
 * Extension helpers for reading and writing XML by slash-separated XPath-like paths, plus an
 * "incomplete" attribute flag. SetNodeValue first calls CreatePath so the target exists, then
 * writes it. The readers fall back to empty text or zero when nothing matches. CreatePath walks
 * the segments, reusing matching children or creating them; a segment like item[@id='3'] both
 * names the element and sets that attribute on it.
 */
using System;
using System.Xml;

namespace Britetec.SystemData
{
  public static class XMLExtensions
  {
    public static bool IsCompleat(this XmlElement element)
    {
      // A missing attribute counts as complete; otherwise only the exact lowercase text "false"
      // does, so "False" or "0" read as incomplete.
      if (!element.HasAttribute("incomplete"))
      {
        return true;
      }

      return element.Attributes["incomplete"].Value == "false";
    }

    public static bool SkipOnUpdate(this XmlAttribute attrib)
    {
      if (attrib.Name == "incomplete")
      {
        return true;
      }

      return false;
    }

    public static void SetCompleat(this XmlElement element, bool compleat)
    {
      element.SetAttribute("incomplete", (!compleat).ToString().ToLower());
    }

    public static void SetNodeValue(this XmlNode node, string path, string value)
    {
      // The XmlNode overload is bound here because node is typed XmlNode, and OwnerDocument is
      // used below, so node must belong to a document rather than be one.
      CreatePath(node, path);

      XmlNode selectedNode = node.SelectSingleNode(path);
      if (selectedNode.NodeType == XmlNodeType.Attribute)
      {
        selectedNode.Value = value;
      }

      if (selectedNode.NodeType == XmlNodeType.Element)
      {
        XmlNodeList nodes = selectedNode.ChildNodes;
        foreach (XmlNode child in nodes)
        {
          selectedNode.RemoveChild(child);
        }

        XmlText textNode = node.OwnerDocument.CreateTextNode(value);
        selectedNode.AppendChild(textNode);
      }
    }

    public static string GetNodeValue(this XmlNode node, string path)
    {
      XmlNode target = node.SelectSingleNode(path);
      // Attributes yield Value, elements their combined InnerText, no match the empty string, and
      // other kinds such as text their Value.
      if (target is XmlAttribute)
      {
        return target.Value;
      }

      if (target is XmlElement)
      {
        return target.InnerText;
      }

      if (target == null)
      {
        return string.Empty;
      }

      return target.Value;
    }

    public static uint GetNodeValueUintFromHEX(this XmlNode node, string path)
    {
      string hexString = node.GetNodeValue(path);
      // A missing or empty value gives 0; otherwise the text is read as base 16, so "1F" yields
      // 31.
      if (!string.IsNullOrEmpty(hexString))
      {
        return Britetec.VidosLite.ConfigManager.Utility.GuardedConvert.ToUInt32(hexString, 16);
      }

      return 0;
    }

    public static XmlNode CreatePath(this XmlNode node, string path)
    {
      XmlNode current = node;
      // Each segment must be non-empty because folder[0] is read, so a leading slash or "//"
      // fails.
      string[] folders = path.Split("/".ToCharArray());
      for (int i = 0; i < folders.Length; i++)
      {
        string folder = folders[i];
        int arrayIndex = folder.IndexOf('[');
        string[] arrayParts = new string[3];
        if (folder[0] == '@')
        {
          // select attribute
          arrayIndex = 1;
          arrayParts[2] = folder.Substring(1);
          folder = string.Empty;
        }
        else if (arrayIndex >= 0 && folder[arrayIndex + 1] == '@')
        {
          // For item[@id='3'] the split gives "item", "", "id", "", "3" and the remainder, so
          // index 2 is the attribute name and index 4 its value.
          arrayParts = folder.Split("[]=@\"'".ToCharArray(), 6);
          int arrayItemIndex = folder.Length - arrayIndex - 3;

          folder = arrayParts[0];
        }

        var element = current as XmlElement;
        if (!string.IsNullOrEmpty(folder))
        {
          XmlNodeList nodes = element.SelectNodes(folder);

          // Descends into a single plain match; with several matches or a predicate it looks up
          // the full segment text, creating the element under current only if that finds nothing.
          if (nodes.Count == 1 && arrayIndex < 0)
          {
            element = nodes.Item(0) as XmlElement;
          }
          else
          {
            XmlNode existing = element.SelectSingleNode(folders[i]);
            if (existing != null)
            {
              element = existing as XmlElement;
            }
            else
            {
              element = node.OwnerDocument.CreateElement(folder);
              current.AppendChild(element);
            }
          }
        }

        if (arrayIndex >= 0)
        {
          // Runs for both "@name" segments and predicates; a bare "@name" has only three parts, so
          // its value stays empty.
          XmlAttribute attribute = node.OwnerDocument.CreateAttribute(arrayParts[2]);
          if (arrayParts.Length > 4)
          {
            attribute.Value = arrayParts[4];
          }

          element.SetAttributeNode(attribute);
          if (i == arrayParts.Length - 1)
          {
            return attribute;
          }
        }
        else
        {
          current.AppendChild(element);
        }

        current = element;
      }

      return current;
    }

    public static XmlNode CreatePath(this XmlDocument document, string path)
    {
      int sourceIndex = path.LastIndexOf('/');
      // With no slash the parent is the document element itself; otherwise the prefix is resolved
      // from it and built recursively when missing.
      string subpath = sourceIndex < 0 ? "." : path.Substring(0, sourceIndex);

      XmlElement parent;
      XmlNodeList parents = document.DocumentElement.SelectNodes(subpath);
      if (parents.Count == 0)
      {
        parent = document.CreatePath(subpath) as XmlElement;
      }
      else
      {
        parent = (XmlElement)parents.Item(0);
      }

      string folder = path.Substring(sourceIndex + 1);
      int arrayIndex = folder.IndexOf('[');
      string[] arrayParts = new string[3];
      if (arrayIndex >= 0 && folder[arrayIndex + 1] == '@')
      {
        arrayParts = folder.Split("[]=@\"'".ToCharArray(), 6);
        int arrayItemIndex = folder.Length - arrayIndex - 3;

        folder = arrayParts[0];
      }

      if (folder.Length > 1 && folder[0] == '@')
      {
        // Attribute
        XmlAttribute attribute = document.CreateAttribute(folder.Substring(1));
        attribute.Value = string.Empty;
        parent.SetAttributeNode(attribute);
        return attribute;
      }

      // The last element segment is always newly created, so "a/b[@id='2']" appends <b id="2"/>
      // under a even if one exists.
      XmlElement child = document.CreateElement(folder);
      if (arrayIndex >= 0)
      {
        XmlAttribute attribute = document.CreateAttribute(arrayParts[2]);
        attribute.Value = arrayParts[4];
        child.SetAttributeNode(attribute);
      }

      parent.AppendChild(child);

      return child;
    }
  }
}
