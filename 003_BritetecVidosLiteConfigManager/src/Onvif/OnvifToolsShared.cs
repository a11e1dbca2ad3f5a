/*
 * Turns captured ONVIF SOAP traffic into separate XML files under an operations folder with
 * request and response subfolders. DisassembleOnvifLogFile reads a text log through a two-state
 * parser (ParsingLevelEn) and gathers the lines between the #_XML_ITEM_BEGIN_# and
 * #_XML_ITEM_END_# markers into a LogItemCollection. That collection then pairs each request with
 * a response of the same name and writes both under a shared counter. GrabXmlFromWiresharkObjects
 * instead loads each exported file as XML, takes the operation name from the SOAP Body, and
 * numbers files per name through DisassembleOnvifLogFile_SetCurFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// Tools for ONVIF
    /// </summary>
    public class OnvifToolsShared
    {
        /// <summary>
        /// Analyses an ONVIF LogFile
        /// </summary>
        /// <param name="logfile"></param>
        public static void DisassembleOnvifLogFile(string logfile)
        {
            // A missing log file ends the method without writing any log entry.
            if (!File.Exists(logfile))
                return;

            string destPath = PathFileTools.GetPath(logfile, true, true);
            // Output goes next to the log file; an empty path from PathFileTools.GetPath stops the
            // method.
            if (destPath.Length == 0)
                return;

            // Backslash separators assume Windows paths; results land in operations\request and
            // operations\response.
            destPath = destPath + "\\operations";

            PathFileTools.DeleteDirectory(destPath, false);

            // A failure creating any of the folders is logged and stops the method before the log
            // is read.
            try
            {
                if (!Directory.Exists(destPath))
                {
                    DirectoryInfo di = Directory.CreateDirectory(destPath);
                }

                if (!Directory.Exists(destPath + "\\request"))
                {
                    DirectoryInfo di = Directory.CreateDirectory(destPath + "\\request");
                }

                if (!Directory.Exists(destPath + "\\response"))
                {
                    DirectoryInfo di = Directory.CreateDirectory(destPath + "\\response");
                }
            }
            catch (Exception e)
            {
                Log(true, "DisassembleOnvifLogFile: " + e.Message);
                return;
            }

            string curFileName = "";
            var level = ParsingLevelEn.GetXmlItemBegin;
            LogItemCollection logItems = new LogItemCollection();

            try
            {
                using (StreamReader sr = File.OpenText(logfile))
                {
                    StringBuilder sb = new StringBuilder();

                    level = ParsingLevelEn.GetXmlItemBegin;

                    // Set from each item's IOType header and reset to true after each item is
                    // stored.
                    bool request = true;

                    // Peek returns -1 at end of stream, so every line is read once.
                    while (sr.Peek() >= 0)
                    {
                        string line = sr.ReadLine();
                        // Runs before the state check, so declarations are also dropped inside
                        // item content and saved fragments start at their first element. Only
                        // lines that begin exactly with this text are removed.
                        if (line.StartsWith("<?xml version="))		// remove XML-Header
                            continue;

                        // Begin state: lines are skipped until one contains the begin marker,
                        // which is then parsed as a header.
                        if (level == ParsingLevelEn.GetXmlItemBegin)
                        {
                            // Search begin mark
                            if (!line.Contains("#_XML_ITEM_BEGIN_#"))
                                continue;
                            sb.Clear();

                            // #_XML_ITEM_BEGIN_# ServiceOperation:http://www.onvif.org/ver10/device/wsdl/GetServiceCapabilities XAddr:/onvif/device_service IOType:request
                            string[] arr = line.Split(" ".ToCharArray());
                            // The header must split on single spaces into exactly marker,
                            // ServiceOperation, XAddr and IOType. An extra space rejects it, and
                            // because the state stays at begin, that item's content lines are
                            // skipped.
                            if (arr == null || arr.Length != 4)
                            {
                                Log(true, "DisassembleOnvifLogFile: Invalid #_XML_ITEM_BEGIN_#");
                                level = ParsingLevelEn.GetXmlItemBegin;
                                continue;
                            }

                            // Splitting at the first ':' only, so a value that itself
                            // contains ':' (such as a full URL with a scheme) is kept whole.
                            string[] arrTmp = arr[1].Split(":".ToCharArray(), 2);
                            if (arrTmp == null || arrTmp.Length != 2 || arrTmp[0] != "ServiceOperation" || string.IsNullOrEmpty(arrTmp[1]))
                            {
                                Log(true, "DisassembleOnvifLogFile: Invalid ServiceOperation");
                                level = ParsingLevelEn.GetXmlItemBegin;
                                continue;
                            }

                            // Get operation name
                            string[] arrTmp2 = arrTmp[1].Split("/".ToCharArray());
                            // At least one '/' is required; the last segment is the operation
                            // name, e.g. GetServiceCapabilities in the example header.
                            if (arrTmp2 == null || arrTmp2.Length < 2)
                            {
                                Log(true, "DisassembleOnvifLogFile: Invalid ServiceOperation");
                                level = ParsingLevelEn.GetXmlItemBegin;
                                continue;
                            }
                            var operationName = arrTmp2[arrTmp2.Length - 1];

                            // Unlike ServiceOperation, XAddr is split on every ':' and must give
                            // exactly two parts, so a value holding a second ':' is rejected.
                            arrTmp = arr[2].Split(":".ToCharArray());
                            if (arrTmp == null || arrTmp.Length != 2 || arrTmp[0] != "XAddr" || string.IsNullOrEmpty(arrTmp[1]))
                            {
                                Log(true, "DisassembleOnvifLogFile: Invalid XAddr");
                                level = ParsingLevelEn.GetXmlItemBegin;
                                continue;
                            }
                            // Drops the first character and turns slashes into underscores:
                            // /onvif/device_service becomes onvif_device_service.
                            var xAddr = arrTmp[1].Substring(1).Replace('/', '_');

                            arrTmp = arr[3].Split(":".ToCharArray());
                            if (arrTmp == null || arrTmp.Length != 2 || arrTmp[0] != "IOType" || string.IsNullOrEmpty(arrTmp[1]))
                            {
                                Log(true, "DisassembleOnvifLogFile: Invalid IOType");
                                level = ParsingLevelEn.GetXmlItemBegin;
                                continue;
                            }

                            // Any IOType other than exactly request is treated as a response.
                            request = arrTmp[1] == "request" ? true : false;

                            // For the example header this gives
                            // onvif_device_service_GetServiceCapabilities; '?' is replaced because
                            // Windows file names cannot contain it.
                            curFileName = xAddr + "_" + operationName;
                            curFileName = curFileName.Replace('?', '_');

                            level = ParsingLevelEn.GetXmlItemContent;
                        }
                        else if (level == ParsingLevelEn.GetXmlItemContent)
                        {
                            // Content state: the end-marker line itself is not kept, and each
                            // collected line was stored with a trailing newline.
                            if (line.Contains("#_XML_ITEM_END_#"))
                            {
                                logItems.Add(curFileName, sb.ToString(), request);
                                level = ParsingLevelEn.GetXmlItemBegin;
                                // Reset so the next header starts from a clean name, buffer and
                                // IOType.
                                request = true;
                                curFileName = "";
                                sb.Clear();
                            }
                            else
                            {
                                sb.Append(line + "\n");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A read error is logged, but the items collected before it are still written
                // below.
                Log(true, "DisassembleOnvifLogFile: " + e.Message);
            }

            // Requests and responses are paired only after the whole log is read, so a response
            // need not directly follow its request.
            logItems.WriteFiles(destPath);
        }

        /// <summary>
        /// Called from external function, dealing with Wireshark-objects
        /// </summary>
        /// <param name="operationName"></param>
        /// <param name="curFileName"></param>
        /// <param name="fileList"></param>
        public static void DisassembleOnvifLogFile_SetCurFileName(string operationName, ref string curFileName, ref Dictionary<string, int> fileList)
        {
            int operationCount = 1;

            // Counts occurrences per name in the caller's dictionary. The first call for
            // onvif_device_service_GetProfiles yields onvif_device_service_GetProfiles_1 and the
            // next yields _2.
            if (fileList.TryGetValue(operationName, out operationCount))
            {
                operationCount++;
                fileList[operationName] = operationCount;
            }
            else
            {
                operationCount = 1;
                fileList.Add(operationName, operationCount);
            }

            // Only curFileName reaches the caller; '?' is replaced after the counter suffix is
            // added.
            operationName = operationName + "_" + operationCount.ToString();
            curFileName = operationName;
            curFileName = curFileName.Replace('?', '_');
        }

        /// <summary>
        /// At least in Wireshark, some files coming not with .xml-extension
        /// These files has to be ignored for our needs too
        /// </summary>
        private static string[] m_invalidFilePrefix = new string[] { "0x", "object", "server" };

        /// <summary>
        /// Dealing with Wireshark-objects instead of a full analysed LOG-File
        /// </summary>
        /// <param name="srcPath"></param>
        /// <param name="dstPath"></param>
        /// <param name="xAddrPrefix"></param>
        public static void GrabXmlFromWiresharkObjects(string srcPath, string dstPath, string xAddrPrefix)
        {
            try
            {
                // Both folders must already exist; a missing one is logged and ends the method.
                if (!Directory.Exists(srcPath))
                {
                    Log(true, "GrabXmlFromWiresharkObjects: Source path not found!");
                    return;
                }

                if (!Directory.Exists(dstPath))
                {
                    Log(true, "GrabXmlFromWiresharkObjects: Destination path not found!");
                    return;
                }

                // Add postfix \operations to destination path !
                dstPath = dstPath + "\\operations";
                // Directory.CreateDirectory also creates the operations folder itself, and
                // existing files in it are left in place.
                if (!Directory.Exists(dstPath + "\\request"))
                {
                    DirectoryInfo di = Directory.CreateDirectory(dstPath + "\\request");
                }

                if (!Directory.Exists(dstPath + "\\response"))
                {
                    DirectoryInfo di = Directory.CreateDirectory(dstPath + "\\response");
                }
            }
            catch (Exception e)
            {
                Log(true, "GrabXmlFromWiresharkObjects: " + e.Message);
                return;
            }

            // One counter per xAddr and operation name across all files of this call, so repeated
            // operations get _1, _2 and so on.
            Dictionary<string, int> fileList = new Dictionary<string, int>();
            string curFileName = "";

            try
            {
                DirectoryInfo di = new DirectoryInfo(srcPath);
                // Only files directly in the source folder are read, in the order GetFiles returns
                // them.
                var files = di.GetFiles();

                foreach (var f in files)
                {
                    // The prefix test is case-sensitive, so a name starting with Object is not
                    // skipped.
                    if (m_invalidFilePrefix.Any(x => f.Name.StartsWith(x)))
                        continue;
                    var doc = XmlTools.GetXmlDocumentFromFile(f.FullName, false);
                    // Files that XmlTools cannot load, or that load with no child nodes, are
                    // skipped without a log entry.
                    if (!string.IsNullOrEmpty(doc.Error) || doc.XmlDocument == null || !doc.XmlDocument.HasChildNodes)
                        continue;

                    string operationName = "";

                    // Get operation name
                    foreach (XmlNode node in doc.XmlDocument.ChildNodes)
                    {
                        // Local names are compared, so any namespace prefix on Envelope and Body
                        // matches, and the first child of Body names the operation. Without an
                        // Envelope or Body the name stays empty and the file is still written with
                        // a name ending in an underscore.
                        if (node.LocalName == "Envelope")
                        {
                            foreach (XmlNode subNode in node.ChildNodes)
                            {
                                if (subNode.LocalName == "Body" && subNode.HasChildNodes)
                                {
                                    operationName = subNode.FirstChild.LocalName;
                                    break;
                                }
                            }
                        }
                    }

                    // Text from the first '(' on is cut away: with prefix onvif_,
                    // device_service(3) gives onvif_device_service. A '(' at position 0 keeps the
                    // whole name.
                    int index = f.Name.IndexOf("(");
                    var xAddr = xAddrPrefix + (index > 0 ? f.Name.Substring(0, index) : f.Name);
                    DisassembleOnvifLogFile_SetCurFileName(xAddr + "_" + operationName, ref curFileName, ref fileList);

                    // Bodies whose first element ends in Response go to the response folder; all
                    // others go to request.
                    var ioType = operationName.EndsWith("Response") ? "response" : "request";

                    try
                    {
                        // The document is written back out with indentation, so the saved file is
                        // pretty-printed.
                        StringWriter sw = new StringWriter();
                        XmlTextWriter xw = new XmlTextWriter(sw);
                        xw.Formatting = Formatting.Indented;
                        doc.XmlDocument.Save(xw);
                        xw.Close();
                        string result = sw.ToString();

                        // Only the first line is removed, and only when a newline follows it.
                        if (result.StartsWith("<?xml version="))		// remove XML-Header
                        {
                            int n = result.IndexOf("\n");
                            if (n > 0)
                                result = result.Substring(n + 1);
                        }

                        // File.CreateText overwrites a file of the same name, e.g. from an earlier
                        // run.
                        StreamWriter file = File.CreateText(dstPath + "\\" + ioType + "\\" + curFileName + ".xml");
                        file.Write(result);
                        file.Close();
                    }
                    catch (Exception e)
                    {
                        // A write error for one file is logged, and the loop moves on to the next
                        // file.
                        Log(true, "GrabXmlFromWiresharkObjects: " + e.Message);
                        continue;
                    }
                    // Reached only when the file was written.
                    OnvifToolsShared.Log("GrabXmlFromWiresharkObjects: Created " + curFileName + ".xml");
                }
            }
            catch (Exception e)
            {
                // An error outside the per-file write, such as listing the source folder, is
                // logged and stops the remaining files.
                Log(true, "GrabXmlFromWiresharkObjects: " + e.Message);
            }
        }

        private static void Log(string msg)
        {
            Log(false, msg);
        }

        /// <summary>
        /// Error messages go to CmLog at ERROR level; all others go at DEBUG.
        /// </summary>
        private static void Log(bool error, string msg)
        {
            CmLog.Log(error ? Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.ERROR : Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.DEBUG, msg);
        }

        /// <summary>
        /// Helper collection for retrieving files pairwise request/response for function DisassembleOnvifLogFile.
        /// </summary>
        public class LogItemCollection
        {
            /// <summary>
            /// Requests and responses are kept in separate lists in read order, which WriteFiles
            /// uses to pair them first-in first-out.
            /// </summary>
            private List<LogItem> m_requests = new List<LogItem>();
            private List<LogItem> m_responses = new List<LogItem>();

            public void Add(string fileName, string xml, bool request)
            {
                if (request)
                {
                    m_requests.Add(new LogItem(fileName, xml));
                    return;
                }

                m_responses.Add(new LogItem(fileName, xml));
            }

            /// <summary>
            /// Write pairwise request/response for each operation.
            /// </summary>
            /// <param name="path"></param>
            public void WriteFiles(string path)
            {
                // Counts written pairs per request name, so skipped pairs leave no gaps in the
                // numbering.
                Dictionary<string, int> operationCounter = new Dictionary<string, int>();

                // Each pass takes the oldest request and removes it at the end, so the loop runs
                // once per request; responses that never match are not written.
                while (m_requests.Count > 0)
                {
                    var request = m_requests[0];
                    LogItem response = null;
                    // Takes the first response with the same name. Because matched responses are
                    // removed, the second GetProfiles request pairs with the second GetProfiles
                    // response.
                    foreach (var r in m_responses)
                    {
                        if (request.FileName == r.FileName)
                        {
                            response = r;
                            break;
                        }
                    }

                    if (response != null)
                    {
                        // A response containing Unauthorized or NotAuthorized anywhere in its text
                        // drops the whole pair.
                        if (!response.Xml.Contains("Unauthorized") && !response.Xml.Contains("NotAuthorized"))
                        {
							// check if read xml data is well formed
							bool wellformed = true;
							// Only the response is checked; if XmlDocument.LoadXml fails on it,
							// neither it nor its request is written.
							XmlDocument xmlDoc = new XmlDocument();
							try
							{
								xmlDoc.LoadXml(response.Xml);
							}
							catch
							{
								wellformed = false;
							}

							if (wellformed)
							{
								// The first written pair for a name gets 1, and later ones get 2,
								// 3 and so on.
								int operationCount = 0;
								if (operationCounter.TryGetValue(request.FileName, out operationCount))
								{
									operationCount++;
									operationCounter[request.FileName] = operationCount;
								}
								else
								{
									operationCount = 1;
									operationCounter.Add(request.FileName, operationCount);
								}

								StreamWriter file = File.CreateText(string.Format("{0}\\request\\{1}_{2}.xml", path, request.FileName, operationCount));
								file.Write(request.Xml);
								file.Close();
								OnvifToolsShared.Log(string.Format("DisassembleOnvifLogFile: Created {0}_{1}.xml", request.FileName, operationCount));

								file = File.CreateText(string.Format("{0}\\response\\{1}Response_{2}.xml", path, response.FileName, operationCount));
								file.Write(response.Xml);
								file.Close();
								OnvifToolsShared.Log(string.Format("DisassembleOnvifLogFile: Created {0}Response_{1}.xml", request.FileName, operationCount));
							}
                        }

                        // Removed even when the pair was skipped, so it cannot pair with a later
                        // request of the same name.
                        m_responses.Remove(response);
                    }

                    // A request without a matching response is dropped here without a file.
                    m_requests.Remove(request);
                }
            }
        }

        public class LogItem
        {
            /// <summary>
            /// FileName is the pairing key shared by a request and its response.
            /// </summary>
            public string FileName = "";
            public string Xml = "";

            public LogItem(string fileName, string xml)
            {
                FileName = fileName;
                Xml = xml;
            }
        }

        /// <summary>
        /// Parser state for DisassembleOnvifLogFile: searching for a begin marker, or collecting
        /// content until the end marker.
        /// </summary>
        public enum ParsingLevelEn
        {
            GetXmlItemBegin,
            GetXmlItemContent
        }
    }
}
