/*
 * Decodes a certificate record from a run of tagged fields and exposes the key label, format,
 * entry-type flags and certificate text as read-only properties. Each field is a 16-bit length,
 * then a 16-bit tag, then length − 4 bytes of data. GetValueViewItems parses a byte array and
 * passes the result to RcppValueView.Get, while VVItems pairs a display label with the name of
 * each property to show. Parsing stops quietly at the first field whose length is below 4 or runs
 * past the array.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{

	/// <summary>
	/// Fields keep their defaults when the matching tag is absent.
	/// </summary>
	public class ConfCertificate : IValueView, IReflectionAware
	{


		ConfCertificateFormatEn m_format;
		string m_certificateSigningRequestKeyLabel = "";
		string m_certificate = "";
		ConfCertificateEntryTypeEn m_entryType;

		/// <summary>
		/// Each row pairs a display label with a property name of this class; the entry type is
		/// shown through EntryTypeString rather than as the raw enum.
		/// </summary>
		public string[,] VVItems
		{
			get
			{
				return  new string[,] 
				{
					{"Certificate SigningRequest/KeyLabel",      "CertificateSigningRequestKeyLabel"},
					{"Format",      "Format"},
					{"EntryType",     "EntryTypeString"},
					{"Certificate", "Certificate"}
				};
			}
		}

		/// <summary>
		/// Parses value into a new instance and passes its type and the instance to
		/// RcppValueView.Get; a null or short array yields an instance with default fields.
		/// </summary>
		public static List<ValueViewItem> GetValueViewItems(byte[] value)
		{
			ConfCertificate conf = new ConfCertificate(value);
			return RcppValueView.Get(typeof(ConfCertificate), conf);
		}


		public string CertificateSigningRequestKeyLabel
		{
			get
			{
				return m_certificateSigningRequestKeyLabel;
			}
		}

		public ConfCertificateFormatEn Format
		{
			get
			{
				return m_format;
			}
		}


		public string Certificate
		{
			get
			{
				return m_certificate;
			}
		}

		public ConfCertificateEntryTypeEn EntryType
		{
			get
			{
				return m_entryType;
			}
		}

		/// <summary>
		/// Is present for visiabiliy in ValueView
		/// </summary>
		public string EntryTypeString
		{
			get
			{
				// Formats the set flags through EnumTools with ',' as the separator.
				return EnumTools.GetStringSetFlagsFromIntEnumValue<ConfCertificateEntryTypeEn>(m_entryType,',');
				
			}
		}

		public ConfCertificate(byte[] arr)
		{
			Set(arr);
		}

		/// <summary>
		/// Can be called again on the same object, and fields whose tags are absent from the new
		/// array keep their earlier values. Arrays that are null or shorter than 4 bytes are
		/// ignored.
		/// </summary>
		public void Set(byte[] arr)
		{
			if (arr == null || arr.Length < 4)
				return;

			int index = 0;

			// Each ParseTag call either consumes one field or moves index to the end, which ends
			// the loop.
			do
			{
				this.ParseTag(arr, ref index);
			}
			while (index < arr.Length);
		}


		private void ParseTag(byte[] arr, ref int index)
		{
			if (index + 4 > arr.Length)
			{
				index = arr.Length;
				return;
			}

			// The field's length covers these 4 header bytes plus the data, so a length of 10
			// carries 6 data bytes.
			int            length = ConvertArray.ToUInt16(arr,index);index+=2;
			ConfCertificateTagEn tag    = (ConfCertificateTagEn)ConvertArray.ToInt16(arr,index);index+=2;

			// A length below 4, or data that would extend past the array, stops parsing by moving
			// index to the end.
			if (length < 4 || index + (length - 4) > arr.Length)
			{
				index = arr.Length;
				return;
			}

			switch(tag)
			{
				case ConfCertificateTagEn.CertificateSigningRequestKeyLabel:
					m_certificateSigningRequestKeyLabel = ConvertArray.ToString(arr,index, length - 4);
					index += (length- 4);
				    break;
				case ConfCertificateTagEn.Format:
	                // Fixed 4-byte value: index moves by the size of the Int32 read, not by length
	                // − 4.
	                m_format = (ConfCertificateFormatEn)ConvertArray.ToInt32(arr,index);index+=4;
                    break;
				case ConfCertificateTagEn.CertificateData:
					m_certificate = ConvertArray.ToString(arr,index, length - 4);
					index += (length- 4);
					break;
				case ConfCertificateTagEn.EntryType:
					m_entryType = (ConfCertificateEntryTypeEn)ConvertArray.ToInt32(arr, index); index += 4;
					break;

				// Tags that are recognized but not stored are skipped by their data length.
				case ConfCertificateTagEn.CertRequestFingerprint:
				case ConfCertificateTagEn.CACertificate:
				case ConfCertificateTagEn.PkeyCertificate:
				case ConfCertificateTagEn.PkeyPassword:
				case ConfCertificateTagEn.CertificationAuthorities:
				case ConfCertificateTagEn.Description:
				case ConfCertificateTagEn.SubjectUniqueIdentifier:
				case ConfCertificateTagEn.Issuer:
				case ConfCertificateTagEn.Statistics:
				case ConfCertificateTagEn.NotBefore:
				case ConfCertificateTagEn.NotAfter:
				case ConfCertificateTagEn.CertAlgoSigned:
				case ConfCertificateTagEn.Subject:
				case ConfCertificateTagEn.LinkValidityDates:
				case ConfCertificateTagEn.LinkOcspUrl:
				case ConfCertificateTagEn.ContentsIdAndPoc:
				case ConfCertificateTagEn.NextCertIdAndPos:
				case ConfCertificateTagEn.IsLocallySigned:
				case ConfCertificateTagEn.IsCertificateAuthority:
				case ConfCertificateTagEn.DoNotImportDatesPhrase:
				case ConfCertificateTagEn.PrivateKeyDataFormat:
				case ConfCertificateTagEn.PrivateKeyData:
					// Skip the data
					index += (length - 4);
					break;
			}
		}
	}


	// Struct Tag{
	//    UInt16  length;
	//    UInt16  tag;
	//    Data  (length - 4)
	// }
	public enum ConfCertificateTagEn : ushort
	{
		CertificateSigningRequestKeyLabel		= 0x1101,
		Format								    = 0x1102,
		CertificateData							= 0x1103,
		CertRequestFingerprint					= 0x1104,
		CACertificate							= 0x1105,
		PkeyCertificate							= 0x1106,
		PkeyPassword							= 0x1107,
		CertificationAuthorities				= 0x1108,
		Description								= 0x1109,
		SubjectUniqueIdentifier					= 0x110a,
		Issuer									= 0x11a0,
		Statistics								= 0x11a1,
		NotBefore								= 0x11a2,
		NotAfter								= 0x11a3,
		CertAlgoSigned							= 0x11a4,
		Subject									= 0x11a5,
		LinkValidityDates						= 0x11a6,
		LinkOcspUrl								= 0x11a7,
		ContentsIdAndPoc						= 0x11a8,
		NextCertIdAndPos						= 0x11a9,
		EntryType								= 0x11aa,
		IsLocallySigned							= 0x11ab,
		IsCertificateAuthority	                = 0x11ac,
		DoNotImportDatesPhrase					= 0x11ad,
		PrivateKeyDataFormat					= 0x11ae,
		PrivateKeyData							= 0x11af
	}
	public enum ConfCertificateFormatEn : uint
	{
		Pkcs7								    = 1,
		Pkcs8								    = 6,
		Pkcs12								    = 7
	}

	/// <summary>
	/// Entry types combine as bit flags, and EntryTypeString lists each one that is set.
	/// </summary>
	[Flags]
	public enum ConfCertificateEntryTypeEn : uint
	{
		CertificateSigningRequest   = 0x00000001,   
		ThisCertificate				= 0x00000002,	
		ThisCertAuthorityStore		= 0x00000004,	
		OtherCertificate			= 0x00000008,	
		OtherCertAuthorityStore		= 0x00000010,	
		OcspStore					= 0x00000020,	
		ThisPrivateKey				= 0x00000040,	
		OtherPrivateKey				= 0x00000080,	
		PkcsChain					= 0x00000100,	
		DeleteWhenNotReferenced		= 0x00000200,	
		CrlStore					= 0x00000400,	
		DeletedCertStore			= 0x00000800,	
		NotPermittedToChange		= 0x00010000,	
		IsNewPrivateKey             = 0x00020000,	
		PermittedToChangeReadOnlyFlags = 0x00040000,	
		CertificateExpired			= 0x80000000,	
		CertNotVerified				= 0x40000000	


	}
}
