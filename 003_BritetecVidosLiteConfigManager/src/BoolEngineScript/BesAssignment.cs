/*
 * Writes one script assignment back as text, "Name:=Value;", with a "//" prefix when it is
 * commented out, followed by any trailing comment and a CRLF.
 */
namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
    public class BesAssignment : BesObject
    {
        public string Value { get; set; } = string.Empty;

        public string GetSourceCode()
        {
            var str = "";
            if (this.IsComment == true)
            {
                str = "//";
            }

            str = str + Name + ":=" + Value + ";" + GetCommentSrcCode() + "\r\n";
            return str;
        }
    }
}
