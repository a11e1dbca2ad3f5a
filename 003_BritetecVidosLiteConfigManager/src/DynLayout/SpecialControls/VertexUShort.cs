using System;
using System.Linq;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.HttpServer.Exceptions;



namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// A vertex with 16-bit coordinates, 4 bytes on the wire.
	/// </summary>
	public class VertexUShort 
	{
		/// <summary>Coordinate x</summary>
		public ushort X;
		/// <summary>Coordinate y</summary>
		public ushort Y;

		/// <summary>Length of the payload in bytes</summary>
		public const int Length = 4;


		public byte[] ByteArrayValue
		{
			get { 
				var bytes = new byte[Length];
				// BitConverter is little endian on Windows, so reversing gives big endian.
				// Example: X=0x0102 gives bytes 01 02.
				Buffer.BlockCopy(BitConverter.GetBytes(X).Reverse().ToArray(),0, bytes,0,2);
				Buffer.BlockCopy(BitConverter.GetBytes(Y).Reverse().ToArray(),0, bytes,2,2);
				return bytes;
			}
		}

		public byte[] ByteArrayValueYX
		{
			get
			{
				var bytes = new byte[Length];
				// Same encoding as ByteArrayValue but with Y first.
				Buffer.BlockCopy(BitConverter.GetBytes(Y).Reverse().ToArray(), 0, bytes, 0, 2);
				Buffer.BlockCopy(BitConverter.GetBytes(X).Reverse().ToArray(), 0, bytes, 2, 2);
				return bytes;
			}
		}

		/// <summary>Node name for xml</summary>
		public string NodeName()
		{
			return m_nodeName;
		}

		protected string m_nodeName = "Position";

		/// <summary>
		/// Constructor
		/// </summary>
		public VertexUShort()
			: this(0, 0)
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="x">"X" coordinate</param>
		/// <param name="y">"Y" coordinate</param>
		public VertexUShort(ushort x, ushort y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="v">Vertex</param>
		public VertexUShort(VertexUShort v)
		{
			X = v.X;
			Y = v.Y;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="xmlNode">Set the "X" and "Y" coordinate from this xml node</param>
		public VertexUShort(XmlNode xmlNode)
		{
			SetXML(xmlNode);
		}

		/// <summary>
		/// Constructor for the vertex
		/// </summary>
		/// <param name="array">In filled byte array</param>
		/// <param name="position">Position</param>
		public VertexUShort(byte[] array, ref int position)
		{
			X = Utils.ToUInt16(array, position);
			Y = Utils.ToUInt16(array, position+2);
			position = position + 4;
		}

		/// <summary>
		/// Throws a NullReferenceException if the left operand is null.
		/// </summary>
		public static bool operator ==(VertexUShort v1, VertexUShort v2)
		{
			return v1.Equals(v2);
		}

		public static bool operator !=(VertexUShort v1, VertexUShort v2)
		{
			return !v1.Equals(v2);
		}

		public override bool Equals(Object obj)
		{
			if (!(obj is VertexUShort)) return false; 

			return ((obj as VertexUShort).X == X) && ((obj as VertexUShort).Y == Y);
		}

		public override int GetHashCode()
		{
			// Equal vertices give equal hashes; swapped coordinates also collide.
			return X.GetHashCode()+Y.GetHashCode();
		}

		#region Xml handling functions

		/// <summary>
		/// Returns the X and Y Coordinate
		/// </summary>
		/// <param name="xmlWriter">Object where the xml should be written to</param>
		public void GetXML(XmlWriter xmlWriter)
		{
			GetXML(xmlWriter, true, true, true);
		}

		/// <summary>
		/// Returns the X and Y Coordinate
		/// </summary>
		/// <param name="xmlWriter">Object where the xml should be written to</param>
		/// <param name="withNodeName">If true add the node name</param>
		/// <param name="withX">If true add node "X"</param>
		/// <param name="withY">If true add node "Y"</param>
		private void GetXML(XmlWriter xmlWriter, bool withNodeName, bool withX, bool withY)
		{
			if (withNodeName)
			{
				xmlWriter.WriteStartElement(NodeName());
			}

			if (withX)
			{
				xmlWriter.WriteStartElement("X");
				xmlWriter.WriteAttributeString("type", "number");
				xmlWriter.WriteString(X.ToString());
				xmlWriter.WriteEndElement();
			}

			if (withY)
			{
				xmlWriter.WriteStartElement("Y");
				xmlWriter.WriteAttributeString("type", "number");
				xmlWriter.WriteString(Y.ToString());
				xmlWriter.WriteEndElement();
			}

			if (withNodeName)
			{
				xmlWriter.WriteEndElement();
			}
		}
		
		/// <summary>
		/// Returns the X and Y Coordinate
		/// </summary>
		/// <param name="xPath">XPath, sub node</param>
		/// <param name="xmlWriter">Object where the xml should be written to</param>
		/// <param name="nodeXPath">Node xpath, can be used to check if there was an action on this node</param>
		public void GetXML(string xPath, XmlWriter xmlWriter, string nodeXPath)
		{
			if (string.IsNullOrEmpty(xPath))
			{
				GetXML(xmlWriter, false, true, true);
			}
			else
			{
				if (xPath == "X")
				{
					GetXML(xmlWriter, false, true, false);
					return;
				}

				if (xPath == "Y")
				{
					GetXML(xmlWriter, false, false, true);
					return;
				}
				
				throw new ConfigServiceException(ConfigServiceException.ExceptionType.NodeNotFound);
			}
		}

		/// <summary>
		/// Expects a "Position" node with numeric X and Y children in the ushort range; anything
		/// else throws BadRequestContent and leaves the vertex unchanged.
		/// </summary>
		public void SetXML(XmlNode xmlNode)
		{
			if (xmlNode == null || xmlNode.LocalName != m_nodeName)
			{
				throw new ConfigServiceException(ConfigServiceException.ExceptionType.BadRequestContent);
			}

			XmlNode xNode = xmlNode.SelectSingleNode("X");
			XmlNode yNode = xmlNode.SelectSingleNode("Y");
			if (xNode == null || yNode == null || String.IsNullOrEmpty(xNode.InnerText) || String.IsNullOrEmpty(yNode.InnerText) )
			{
				throw new ConfigServiceException(ConfigServiceException.ExceptionType.BadRequestContent);
			}
               

			ushort x, y;
			if (!ushort.TryParse(xNode.InnerText, out x) || !ushort.TryParse(yNode.InnerText, out y))
			{
				throw new ConfigServiceException(ConfigServiceException.ExceptionType.BadRequestContent);
			}
			X = x;
			Y = y;
		}

		public void SetXML(string xPath, XmlDocumentFragment fragment, string nodeXPath)
		{
		}
		
		public void SetXML(string xPath, XmlNode xmlNode, string nodeXPath)
		{
			if (string.IsNullOrEmpty(xPath))
			{
				SetXML(xmlNode);
			}
			else
			{
				// Sets only the coordinate named by xPath; any other path throws NodeNotFound.
				if (xPath == "X" || xPath == "Y")
				{
					ushort coor;
					if (xmlNode == null || !ushort.TryParse(xmlNode.InnerText, out coor))
					{
						throw new ConfigServiceException(ConfigServiceException.ExceptionType.BadRequestContent);
					}
					
					if (xPath == "X")
					{
						X = coor;
					}
					if (xPath == "Y")
					{
						Y = coor;
						return;
					}
				}
				else
				{
					throw new ConfigServiceException(ConfigServiceException.ExceptionType.NodeNotFound);
				}
			}
		}

		#endregion
	}
}
