/*
 * Describes a remote device and converts it to and from a binary layout. The layout holds six MAC
 * bytes, two unused bytes, 16-bit line and coder counts at 8 and 10, and a 32-bit forwarder count
 * at 12. Four bytes per forwarder follow, then URL, password and device name, each a 16-bit length
 * followed by that many bytes. The first two forwarders double as the HTTP and HTTPS port pairs;
 * those properties read 0 and ignore writes when the entry is missing. Set stops at the first
 * field that would run past the array and keeps what it had already read.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfAddRemoteDevice
	{
		public ushort		Index;
		public string		MAC			= "";
		public UInt16		LineCnt		= 0;
		public UInt16		MaxCoderPerLine	= 0;
		public UInt16		HttpRemotePort
		{
			get
			{
				return Forwarders.Count > 0 ? Forwarders[0].Value1 : (ushort)0;
			}
			set
			{
				if (Forwarders.Count > 0) Forwarders[0].Value1 = value;
			}
		}

		public UInt16		HttpForwarderPort
		{
			get
			{
				return Forwarders.Count > 0 ? Forwarders[0].Value2 : (ushort)0;
			}
			set
			{
				if (Forwarders.Count > 0) Forwarders[0].Value2 = value;
			}
		}

		public UInt16		HttpsRemotePort
		{
			get
			{
				return Forwarders.Count > 1 ? Forwarders[1].Value1 : (ushort)0;
			}
			set
			{
				if (Forwarders.Count > 1) Forwarders[1].Value1 = value;
			}
		}

		public UInt16		HttpsForwarderPort
		{
			get
			{
				return Forwarders.Count > 1 ? Forwarders[1].Value2 : (ushort)0;
			}
			set
			{
				if (Forwarders.Count > 1) Forwarders[1].Value2 = value;
			}
		}
		public List<GenericContainer2<UInt16, UInt16>> Forwarders = new List<GenericContainer2<ushort, ushort>>();
		public string		URL			= "";
		public SecureString	Password	= new System.Security.SecureString();
		public string		DeviceName	= "";
		
		public ConfAddRemoteDevice(ushort index)
		{
			Index = index;
		}

		/// <summary>
		/// Creates the two zeroed HTTP and HTTPS forwarder entries whatever the argument's value;
		/// Index stays 0.
		/// </summary>
		public ConfAddRemoteDevice(bool initForwarders)
		{
			for (int i = 0; i < 2; i++)
			{
				GenericContainer2<ushort, ushort> current = new GenericContainer2<ushort, ushort>();
				Forwarders.Add(current);
				current.Value1 = 0;
				current.Value2 = 0;
			}
		}

		public ConfAddRemoteDevice(byte[]arr)
		{
			Set(arr);
		}
					
		public byte []GetByteArr()
		{
			int forwardersSize = 8;
			int urlSize = 2 + URL.Length;
			int passwordSize = 2 + Password.Length;
			int deviceNameSize = 2 + DeviceName.Length;

			
			// The buffer holds 52 bytes (44 plus 8) ahead of the strings, room for the 16-byte
			// header and up to nine forwarders. With two forwarders, the strings start at 24 and
			// 28 zero bytes follow them.
			byte[] arr = new byte[44 + forwardersSize + urlSize + passwordSize + deviceNameSize];
			// The MAC is expected as six hyphen-separated hex pairs, e.g. "00-1A-2B-3C-4D-5E". Any
			// other part count leaves the MAC bytes zero, and a part that isn't hex makes
			// Convert.ToByte throw.
			string[] arrMacParts = MAC.Split("-".ToCharArray());
			if (arrMacParts != null && arrMacParts.Length == 6)
			{
				for (int i=0; i<6; i++)
				{
					arr[i] = Convert.ToByte(arrMacParts[i], 16);
				}
			}
			// Bytes 6 and 7 stay zero.
			int nOffs = 8;
			ConvertArray.FromUInt16(ref arr, nOffs, LineCnt);
			nOffs += 2;

			ConvertArray.FromUInt16(ref arr, nOffs, MaxCoderPerLine);
			nOffs += 2;

			ConvertArray.FromUInt32(ref arr, nOffs, (uint)Forwarders.Count);
			nOffs += 4;

			foreach (var forwarder in Forwarders)
			{
				ConvertArray.FromUInt16(ref arr, nOffs, forwarder.Value1);
				nOffs += 2;
				ConvertArray.FromUInt16(ref arr, nOffs, forwarder.Value2);
				nOffs += 2;
			}

			ConvertArray.FromUInt16(ref arr, nOffs, (ushort)URL.Length);
			nOffs += 2;
			if (URL.Length > 0)
			{
				ConvertArray.FromString(ref arr, nOffs, URL.Length, URL);
				nOffs += URL.Length;
			}

			// The password's length prefix is its character count.
			ConvertArray.FromUInt16(ref arr, nOffs, (ushort)Password.Length);
			nOffs += 2;
			if (Password.Length > 0)
			{
				SecureStringTools.FillASCIArray(Password, ref arr, nOffs, Password.Length);
				nOffs += Password.Length;
			}

			ConvertArray.FromUInt16(ref arr, nOffs, (ushort)DeviceName.Length);
			nOffs += 2;
			if (DeviceName.Length > 0)
			{
				ConvertArray.FromString(ref arr, nOffs, DeviceName.Length, DeviceName);
			}

			return arr;
		}

		/// <summary>
		/// MAC and Forwarders are appended to rather than replaced, so Set expects a new object or
		/// one emptied with Clear.
		/// </summary>
		public void Set(byte[] arr)
		{
			if (arr == null || arr.Length < 22)
			{
				return;
			}

			for (int i=0; i<6; i++)
			{
				if (i > 0)
				{
					MAC += "-";
				}

				MAC += string.Format("{0:X2}", arr[i]);
			}

			int ofs = 8;

			LineCnt = ConvertArray.ToUInt16(arr, ofs);
			ofs += 2;

			MaxCoderPerLine	= ConvertArray.ToUInt16(arr, ofs);
			ofs += 2;
			int size = ConvertArray.ToInt32(arr, ofs);
			ofs += 4;
			// The forwarder count must fit in the remaining bytes. For example, a 40-byte array
			// leaves (40-16)/4 = 6 entries. A negative or larger count stops parsing before any
			// forwarder or string is read.
			if (size < 0 || size > (arr.Length - ofs) / 4)
			{
				return;
			}

			for (int i = 0; i < size; i++)
			{
				GenericContainer2<ushort, ushort> current = new GenericContainer2<ushort, ushort>();
				current.Value1 = ConvertArray.ToUInt16(arr, ofs);
				ofs += 2;
				current.Value2 = ConvertArray.ToUInt16(arr, ofs);
				Forwarders.Add(current);
				ofs += 2;
			}
			// Each string needs two bytes for its length and then that many bytes; otherwise
			// parsing stops here.
			if (arr.Length - ofs < 2)
			{
				return;
			}
			int urlLen = (int)ConvertArray.ToUInt16(arr, ofs);
			ofs += 2;
			if (urlLen > arr.Length - ofs)
			{
				return;
			}
			URL = ConvertArray.ToString(arr, ofs, urlLen);
			ofs += urlLen;

			if (arr.Length - ofs < 2)
			{
				return;
			}
			int passwordLen = (int)ConvertArray.ToUInt16(arr, ofs);
			ofs += 2;
			if (passwordLen > arr.Length - ofs)
			{
				return;
			}
			Password = SecureStringTools.SecureString(ConvertArray.ToString(arr, ofs, passwordLen), false);
			ofs += passwordLen;

			if (arr.Length - ofs < 2)
			{
				return;
			}
			int devNameLen = ConvertArray.ToUInt16(arr, ofs);
			ofs += 2;
			if (devNameLen > arr.Length - ofs)
			{
				return;
			}
			DeviceName = ConvertArray.ToString(arr, ofs, devNameLen);
		}

		/// <summary>
		/// Index is kept, so a cleared entry stays at its place in a collection.
		/// </summary>
		public void Clear()
		{
			MAC = "";
			LineCnt = 0;
			MaxCoderPerLine = 0;
			Forwarders.Clear();
			URL = "";
			Password = new System.Security.SecureString();
			DeviceName = "";
		}
	}            
}
