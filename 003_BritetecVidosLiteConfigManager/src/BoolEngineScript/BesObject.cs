/*
 * Base for parsed script statements: holds the statement kind, name, commented-out flag and
 * trailing comment text. GetCommentSrcCode puts " //" back in front of a non-empty comment.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
    public class BesObject
    {
        public enum BesObjectType
        {
            Unknown,
            Keyword,
            Statement,
            Assignment
        }

        public BesObjectType Type { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsComment { get; set; } = false;
        public string Comment { get; set; } = string.Empty;

        public string GetCommentSrcCode()
        {
            if (this.Comment.Length == 0)
            {
                return "";
            }
            return " //" + Comment;
        }
    }
}
