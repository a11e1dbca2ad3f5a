/*
 * Reads an RCPP log file line by line, reformats each line whose first ten characters look like a
 * dash-separated date, and shows the result in a TextViewer window titled with the file path.
 * Lines with a send, recv, tout or " rst" marker after the timestamp go through ParseRcppHeader,
 * which turns the dotted header into a command, opcode name, message kind and value or error text.
 * All other lines are copied unchanged.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    /// <summary>
    /// Contains several tools for the RCPP log.
    /// </summary>
    public class LogConverter
    {
        /// <summary>
        /// Opens an RCPP log file in a TextViewer.
        /// </summary>
        public static void OpenRcppLog(string file)
        {
            // A missing file returns quietly, with no message and no window.
            if(!System.IO.File.Exists(file))
            {
                return;
            }

            TextReader textReader = null;
            try
            {
                // FileShare.ReadWrite lets the log be read while another process still has it open
                // for writing.
                textReader = new StreamReader(new FileStream(file,FileMode.Open,FileAccess.Read,FileShare.ReadWrite));
            }
            catch(Exception ex)
            {
                TopMostMessageBox.Show(ex.Message,"Open log file",MessageBoxButtons.OK,MessageBoxIcon.Error);
                return;
            }

            StringWriter sw = new StringWriter();
            string line = textReader.ReadLine();

            bool bParseRcpLine=false;
            while ( line != null )
            {
                bParseRcpLine=false;
                // The first 10 characters must split on '-' into parts of 4, 2 and 2 characters,
                // as in "2010-05-17".
                if(line.Length>23)
                {
                    String[] split=line.Substring(0,10).Split("-".ToCharArray());
                    if( split!=null && split.Length==3 && split[0].Length==4 && split[1].Length==2 && split[2].Length==2)
                    {
                        bParseRcpLine=true;
                        // The first 24 characters are kept as the timestamp, so the four-character
                        // marker that follows starts at index 24.
                        sw.Write(line.Substring(0,24)+" ");
                    }
                }
                if(bParseRcpLine)
                {
                    if(line.Length>29)
                    {
                        string sPreli = line.Substring(24,4);
                        // " rst" has a leading space so that it fills the same four-character slot
                        // as the other markers.
                        if(sPreli=="send" || sPreli=="recv" || sPreli=="tout" || sPreli==" rst")
                        {
                            sw.Write(sPreli+"  "+ParseRcppHeader(line)+"\n");
                        }
                        else
                        {
                            sw.Write(line.Substring(24)+"\n");
                        }
                    }
                }
                else
                {
                    sw.Write(line+"\n");
                }
                line=textReader.ReadLine();
            }
            textReader.Close();

            TextViewer viewer = new TextViewer(sw.ToString(),4u,false,false);
            sw.Close();
            viewer.Width=1000;
            viewer.Height=500;
            viewer.Text = file;
            viewer.Show();
        }
        
        private static string ParseRcppHeader(string line)
        {
            // A line shorter than 65 characters comes back whole, so the caller writes the full
            // line again after the marker.
            if(line.Length<65)
            {
                return line;
            }
            // The 35 characters from index 29 must split into exactly four dot-separated fields,
            // or the header is shown empty.
            string[] split = line.Substring(29,35).Split(new char[]{'.'});
            if(split==null || split.Length!=4)
            {
                return "";
            }
            // The first field is uppercased and followed by "n". Two characters of the fourth
            // field are then added without a leading zero, so "05" gives "5" and "12" stays "12".
            StringBuilder sb = new StringBuilder(split[0].ToUpper()+"n");
            if(split[3].Substring(2,1)=="0")
            {
                sb.Append(split[3].Substring(3,1));
            }
            else
            {
                sb.Append(split[3].Substring(2,2));
            }
            string opcode = RcppOpCodeTranslator.GetFromXmlString("rcpp:"+split[0].ToUpper());
            if(opcode.Length>0)
            {
                sb.Append("  "+opcode);
            }
            int errorCode = 0;
            int dataLen = 0;
            try
            {
                // Characters 4 to 7 of the fourth field are read as a hex data length, so "0004"
                // gives 4. If parsing fails, it stays 0 and no value is shown.
                dataLen = Convert.ToInt32(split[3].Substring(4,4),16);
            }
            catch{}
            string value="";
            // The value is whatever text follows the last ": " in the line.
            int pos = line.LastIndexOf(": ");
            if(pos>0)
            {
                value = line.Substring(pos+2);
            }

            // The second character of the second field picks the kind. Any character other than 0,
            // 1, 2, 3 or f adds nothing.
            switch(split[1].Substring(1,1))
            {
                case "0":
                    sb.Append("  Request");
                    if(dataLen>0)
                    {
                        sb.Append("  Value: "+value);
                    }
                    break;
                case "1":
                    sb.Append("  Reply");
                    if(dataLen>0)
                    {
                        sb.Append("  Value: "+value);
                    }
                    break;
                case "2":
                    sb.Append("  Message");
                    if(dataLen>0)
                    {
                        sb.Append("  Value: "+value);
                    }
                    break;
                case "3":
                case "f":
                    sb.Append("  Error");
                    try
                    {
                        // The value is read as hex. If parsing fails or the result is zero, no
                        // error text is added.
                        errorCode = Convert.ToInt32(value,16);
                    }
                    catch{}
                    if(errorCode>0)
                    {
                        if(split[1].Substring(1,1)=="3")
                        {
                            sb.Append("  "+RcppDevice.GetErrorString(errorCode,0));
                        }
                        else if(split[1].Substring(1,1)=="f")
                        {
                            // Kind f codes are looked up with 0x100 set, so 0x2A becomes 0x12A and
                            // stays apart from kind 3 codes.
                            sb.Append("  "+RcppDevice.GetErrorString(0x100|errorCode,0));
                        }
                    }
                    break;
            }

            return sb.ToString();
        }
    }
}
