/*
 * Reads a controller description from XML. GetControllerInfo and GetControllerInterface turn the
 * recognised children of every "info" or "interface" child of root into label and value pairs,
 * skipping other element names. GetControllerSerialPort parses the interface's "type" and
 * "settings" children into a SerialPort. Info labels are fixed strings, while interface labels go
 * through the "OutputDialog" translation context.
 */
using System.Collections;
using System.Xml;

using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
   public class SCController
   {
      public SCController()
      {
      }
      
      static string tr(string text)
      {
         return Britetec.Translator.Translate("OutputDialog", text);
      }

      public static ArrayList GetControllerInfo(XmlNode root)
      {
         ArrayList controllerInfoList = new ArrayList();
         foreach(XmlNode infoNode in root.ChildNodes)
         {
            if (infoNode.Name == "info")
            {
               foreach(XmlNode childNode in infoNode)
               {
                  if (childNode != null)
                  {
                     if (childNode.Name == "manufacturer")
                     {
                        controllerInfoList.Add(new StringPairObject("Manufacturer:", childNode.InnerText));
                     }
                     else if (childNode.Name == "model")
                     {
                        controllerInfoList.Add(new StringPairObject("Model:", childNode.InnerText));
                     }
                     else if (childNode.Name == "type")
                     {
                        controllerInfoList.Add(new StringPairObject("Type:", childNode.InnerText));
                     }
                     else if (childNode.Name == "protocol")
                     {
                        controllerInfoList.Add(new StringPairObject("Protocol:", childNode.InnerText));
                     }
                  }
               }
            }
         }
         return controllerInfoList;
      }

      public static System.Collections.ArrayList GetControllerInterface(XmlNode root)
      {
         ArrayList controllerInterfaceList = new ArrayList();
         foreach(XmlNode infoNode in root.ChildNodes)
         {
            if (infoNode.Name == "interface")
            {
               foreach(XmlNode childNode in infoNode)
               {
                  if (childNode != null)
                  {
                     if (childNode.Name == "type")
                     {
                        controllerInterfaceList.Add(new StringPairObject(tr("Type"), childNode.InnerText));
                     }
                     else if (childNode.Name == "settings")
                     {
                        controllerInterfaceList.Add(new StringPairObject(tr("Settings"), childNode.InnerText));
                     }
                  }
               }
            }
         }
         return controllerInterfaceList;
      }   
   
      /// <summary>
      /// Builds one SerialPort from every "interface" child of root. Example: type "RS485" with
      /// settings "9600,8N1" gives RS485, baud 9600, 8 data bits, no parity and 1 stop bit.
      /// </summary>
      public static SerialPort GetControllerSerialPort(XmlNode root)
      {
         SerialPort interfaceSerialPort = new SerialPort();
         int serialPortSettings = 0;

         // find setings node in interface node
         foreach(XmlNode infoNode in root.ChildNodes)
         {
            if (infoNode.Name == "interface")
            {
               foreach(XmlNode childNode in infoNode)
               {
                  if (childNode != null)
                  {
                     if (childNode.Name == "type")
                     {
                        serialPortSettings++;
                        // The type is compared in lower case, so "RS232" and "rs232" match; an
                        // unknown type leaves the port's default type.
                        string type = childNode.InnerText.ToLower();
                        switch (type)
                        {
                           case "rs232":
                              interfaceSerialPort.Type = SerialPortType.RS232;
                              break;
                           case "rs485":
                              interfaceSerialPort.Type = SerialPortType.RS485;
                              break;
                           case "bilinx":
                              interfaceSerialPort.Type = SerialPortType.Bilinx;
                              break;
                        }
                     }
                     else if (childNode.Name == "settings")
                     {
                        serialPortSettings++;
                        string sspc = childNode.InnerText;
                        int commaIndex = sspc.IndexOf(",");
                        // No comma, or a comma in first place, leaves no baud rate to read, so
                        // null is returned.
                        if (commaIndex <= 0)
                        {
                           return null;
                        }

                        // baudrate
                        try
                        {
                           // A baud rate that is not a number makes Convert.ToInt32 throw, which
                           // becomes null.
                           interfaceSerialPort.BaudRate = System.Convert.ToInt32(sspc.Substring(0, commaIndex));
                        }
                        catch
                        {
                           return null;
                        }
                        sspc = sspc.Substring(commaIndex+1);

                        // data bit
                        try
                        {
                           // After the comma, the characters are read one at a time by position. A
                           // part shorter than three characters makes Substring throw. The try
                           // blocks around the data bits and stop bits turn that into null, and
                           // the parity read at index 1 returns null when the part is too short.
                           interfaceSerialPort.DataBits = System.Convert.ToInt32(sspc.Substring(0, 1));
                        }
                        catch
                        {
                           return null;
                        }

                        // patity
                        if (sspc.Length < 2)
                        {
                           return null;
                        }
                        // The parity letter is matched case-sensitively; any other letter leaves
                        // the default parity and parsing goes on.
                        switch ( sspc.Substring(1, 1) )
                        {
                           case "N":
                              interfaceSerialPort.Patity = SerialPortParity.None;
                              break;
                           case "E":
                              interfaceSerialPort.Patity = SerialPortParity.Even;
                              break;
                           case "O":
                              interfaceSerialPort.Patity = SerialPortParity.Odd;
                              break;
                        }

                        // stop bit
                        try
                        {
                           interfaceSerialPort.StopBits = System.Convert.ToInt32(sspc.Substring(2, 1));
                        }
                        catch
                        {
                           return null;
                        }
                     }
                  }
               }
            }
         }
         // Exactly two recognised nodes must have been seen across all interface children. One
         // type and one settings passes; two interfaces with both give four, and a missing node
         // gives one, both returning null.
         if (serialPortSettings == 2)
         {
            return interfaceSerialPort;
         }
         return null;
      }
   }
}
