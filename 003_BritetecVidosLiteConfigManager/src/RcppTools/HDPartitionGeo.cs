/*
 * Keeps a list of 16-bit partition size codes in which 0 marks a free slot. Set reads the list
 * from 2 bytes per entry and Get writes it back the same way. A code with bit 15 set holds its
 * size in thousands in the low 15 bits, which GetSizeMByte and GetSizeGBMByte convert. The other
 * methods work on the same array: they find or count free and used slots, build a value-map string
 * of free ids, edit one size, pack used sizes to the front and cut the list short.
 */
using System;
using System.Web;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class HDPartitionGeo
	{
		/// <summary>
		/// Starts empty, so every query works before Set or Create has been called.
		/// </summary>
		private ushort[] m_size = new ushort[0];

		public int Count{ get { return m_size.Length; } }

		public HDPartitionGeo()
		{}

		public HDPartitionGeo(byte[] arr)
		{
			Set(arr);
		}

		public void Set(byte[] arr)
		{
			if (arr==null || arr.Length==0)
				return;

			int count = arr.Length / 2;
			
			// Odd-length input is rejected and the earlier sizes are kept.
			if (count*2 != arr.Length)
				return;

			m_size = new UInt16[count];
			int ix = 0;

			for (int i=0;i<count;i++)
			{
				m_size[i] = ConvertArray.ToUInt16(arr, ix);
				ix += 2;
			}
		}

		/// <summary>
		/// Out-of-range indexes are ignored silently.
		/// </summary>
		public void SetSize(int index, UInt16 val)
		{
			if (index < 0 || index >= m_size.Length)
				return;

			m_size[index] = val;
		}

		public byte[] Get()
		{
			byte[] arr = new byte[m_size.Length*2];
			
			int ix = 0;

			for (int i=0;i<m_size.Length;i++)
			{
				ConvertArray.FromUInt16(ref arr, ix, m_size[i]);
				ix += 2;
			}

			return arr;
		}
		public UInt16 GetSize(int index)
		{
			if (index < 0 || index >= m_size.Length)
				return 0;
			else
				return m_size[index];
		}

		/// <summary>
		/// Sums the decoded sizes. For example, {500, 0x8002} gives 500 + 2000 = 2500.
		/// </summary>
		public UInt32 GetTotalSizeMByte()
		{
			UInt32 sz = 0;

			for (int i=0;i<m_size.Length;i++)
			{
				sz += GetSizeMByte(m_size[i]);
			}

			return sz;
		}

		/// <summary>
		/// Returns a zero-based index, while GetValueMapFreePartitonID numbers the same slots from
		/// 1.
		/// </summary>
		public int GetFirstFreePartitionNumber()
		{
			for (int i=0;i<m_size.Length;i++)
			{
				if (m_size[i] == 0)
				{
					return i;
				}
			}

			//	no free partition
			return -1;
		}

		/// <summary>
		/// For example, sizes {500, 0, 0, 0} with maxPartition 3 give "2=2|3=3". Slot 3 would be id
		/// 4, which is above 3, and because ids rise with i the loop returns there.
		/// </summary>
		public string GetValueMapFreePartitonID(int maxPartition)
		{
			string res = "";
			int freePartitionID = 0;
			for (int i=0;i<m_size.Length;i++)
			{
				if (m_size[i] == 0)
				{		// compute free partition ID
					freePartitionID = i + 1;
					if (freePartitionID > maxPartition)
					{
						return res;
					}
					if (res.Length == 0)
					{
						res = freePartitionID.ToString() + "=" + freePartitionID.ToString();
					}
					else
					{		// append partition ID
						res = res + "|" + freePartitionID.ToString() + "=" + freePartitionID.ToString();
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Counts the non-zero entries, the same count that GetCountOfPartitions gives.
		/// </summary>
		public int GetNumberOfUsedPartitions()
		{
			int cnt = 0;

			for (int i=0;i<m_size.Length;i++)
			{
				if (m_size[i] > 0)
				{
					cnt++;
				}
			}

			return cnt;
		}

		/// <summary>
		/// For example, 0x8002 decodes to 2 * 1000 = 2000, and 1500 has no flag, so it comes back
		/// as 1500.
		/// </summary>
		public static UInt32 GetSizeMByte(UInt16 size)
		{
			UInt32 sz = (UInt32)size;

			if ((sz & 0x8000) == 0x8000)
			{
				sz &= (UInt32)0x7fff;
				sz *= 1000;
			}

			return sz;
		}

		/// <summary>
		/// Values up to 0x7fff (32767) are stored as they are. 40000 becomes 40 | 0x8000. The
		/// remainder below 1000 is dropped, so 40500 also encodes to 40 | 0x8000 and decodes to
		/// 40000.
		/// </summary>
		public static UInt16 GetSizeGBMByte(UInt32 size)
		{
			UInt32 sz = size;

			if (sz > 0x7fff)
			{
				sz /= 1000;
				sz |= (UInt32)0x8000;
			}

			return (UInt16)sz;
		}

		public int GetCountOfPartitions()
		{
			int cnt = 0;

			for (int i=0;i<m_size.Length;i++)
			{
				if (m_size[i] > 0)
				{
					cnt++;
				}
			}

			return cnt;
		}

		/// <summary>
		/// Replaces the list with count zero entries and drops every earlier size.
		/// </summary>
		public void Create(int count)
		{
			m_size = new UInt16[count];
		}

		public void ClearAllSizes()
		{
			for (int i=0;i<m_size.Length;i++)
			{
				m_size[i] = 0;
			}
		}

		// this method moves all non-zero items to the beginning of the m_size array
		public void Arrange()
		{
			// Keeps the order of the used sizes and the length of the list, so {0, 5, 0, 7}
			// becomes {5, 7, 0, 0}.
			UInt16[] tmp = new UInt16[m_size.Length];

			// copy only not zero items
			int ix = 0;
			for (int i=0;i<m_size.Length;i++)
			{
				if (m_size[i] != 0)
				{
					tmp[ix] = m_size[i];
					ix++;
				}
			}

			ClearAllSizes();

			for (int i=0;i<m_size.Length;i++)
			{
				m_size[i] = tmp[i];
			}
		}

		/// <summary>
		/// Only shrinks the list and keeps the first partitionsCount entries. Calling Arrange first
		/// moves the used sizes into that kept range.
		/// </summary>
		public void Trim(int partitionsCount)
		{
			if (partitionsCount < 0)
				return;

			if (m_size.Length <= partitionsCount)
				return;

			UInt16[] tmp = new UInt16[partitionsCount];

			for (int i=0;i<partitionsCount;i++)
			{
				tmp[i] = m_size[i];
			}

			m_size = tmp;
		}
	}
}
