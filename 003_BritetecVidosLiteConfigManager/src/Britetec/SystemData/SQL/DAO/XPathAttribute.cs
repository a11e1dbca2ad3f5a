/*
 * Marks a property with the XPath of its XML source and a conversion rule. GetDAOValue turns XML
 * text into the property's value when a record is loaded, and GetXMLValue turns a property value
 * back into XML text. The default value is used only for BoolToNumber properties whose text is not
 * a number.
 */
#region
using System;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;
#endregion

namespace Britetec.SystemData.SQL.DAO
{
    [AttributeUsage(AttributeTargets.Property)]
    public class XPathAttribute : Attribute
    {
        public string XPath;

        private ConvertType convert;
        private Object defaultValue;
        /// <summary>
        /// Device's constructor skips properties with Setter false; Camera's does not check it.
        /// </summary>
        public bool Setter = true;


        public XPathAttribute(string xpath) : this(xpath, ConvertType.None, null)
        {
        }

        public XPathAttribute(string xpath, ConvertType convert, object defValue=null)
        {
            XPath = xpath;
            this.convert = convert;
            this.defaultValue = defValue;
        }


        public string GetXMLValue(object val, Encryption key)
        {
            // A null value becomes "0x00" for hex fields and an empty string otherwise.
            if (val==null)
            {
                if (convert == ConvertType.Hex)
                {
                    return "0x00";
                }
                return string.Empty;
            }

            switch (convert)
            {
                case ConvertType.Hex:
                    // Values that do not fit an unsigned 32-bit number, negatives included, are
                    // written as "0x00".
                    if (uint.TryParse(val.ToString(), out uint xmlval))
                    {
                       return IntTools.ConvertToHexString(xmlval, 2, true);
                    }
                    else
                    {
                        return "0x00";
                    }
                case ConvertType.BoolToNumber:
                    return (bool) val ? "1" : "0";
                case ConvertType.EncryptedBase64:
                    // The reverse of GetDAOValue: the object holds the encrypted Base64 form, and
                    // the XML gets the decrypted text.
                    return key.Decrypt((string)val, Encoding.Unicode, false);
                default:
                    return val.ToString();
            }
        }

        public object GetDAOValue(string xmlValue, Type propertyType, Encryption key)
        {
            if (propertyType == typeof(string))
            {
                if (convert == ConvertType.EncryptedBase64)
                {
                    return key.EncryptToBase64(xmlValue, Encoding.Unicode, false);
                }
                return xmlValue;
            }

            // Hex text is read in base 16 and other unsigned types in base 10; empty text gives 0.
            if (convert==ConvertType.Hex || propertyType==typeof(byte) || propertyType==typeof(uint) || propertyType==typeof(ulong))
            {
                var uintval = string.IsNullOrEmpty(xmlValue) ?0: GuardedConvert.ToUInt32(xmlValue,  convert == ConvertType.Hex ? 16 : 10);
                if (propertyType==typeof(byte))
                {
                    return (byte)uintval;
                }
                return uintval;
            }
            else if (propertyType==typeof(int) || propertyType==typeof(int) || propertyType==typeof(Int16))
            {
                // Text that is not an integer leaves val at 0.
                int.TryParse(xmlValue, out int val);
                return val;
            }
            else if ((convert==ConvertType.BoolToNumber && propertyType==typeof(bool)))
            {
                // Any nonzero number means true, e.g. "2". Empty or non-numeric text falls back to
                // the default, such as true for configured.
                if (ulong.TryParse(xmlValue, out ulong val))
                {
                    return val != 0;
                }
                else if (this.defaultValue!=null)
                {
                    return this.defaultValue;
                }
                return false;
                
            }

            // Any other type, such as a bool without BoolToNumber, is rejected.
            throw new NotSupportedException();
        }
    }
}
