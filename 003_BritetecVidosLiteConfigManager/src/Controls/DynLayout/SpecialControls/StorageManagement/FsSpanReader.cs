/*
 * Reads the file-system span of one storage descriptor from a device and stores the result on that
 * descriptor. ReadSpan first checks the descriptor's manager status and type. If a read is
 * allowed, it builds a 12-byte request with GetRequest and starts an asynchronous device read,
 * passing the descriptor as the tag. OnValueResponse either parses the reply into d.fsSpan or
 * records the error there. Every path ends by raising FsSpanReadDone. Callers then ask the stored
 * FsSpan whether the storage needs formatting or migration.
 */
using System;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
	/// <summary>
	/// Summary description for SpanReader.
	/// </summary>
	public class FsSpanReader
	{
		public struct FsSpan
		{
			public const int TIMEOUT = 5000;
			public ushort spanCnt;
			/// <summary>
			/// The product is computed in 64 bits: spanCnt 3 with spanSize 0x40000000 gives
			/// 3221225472, which a 32-bit multiply would overflow.
			/// </summary>
			public ulong Size => (ulong)this.spanCnt * this.spanSize;
			public uint spanSize;
			/// <summary>
			/// GetRequest writes only bytes 0 to 5 of this length, so bytes 6 to 11 of every
			/// request stay zero.
			/// </summary>
			public const int len = (3*4); // 12

			public enum InternalErrorType : ushort
			{
				UNKNOWN = 0,
				NO_ERROR = 1,
				SPECIFIC = 2,
				NOT_POSSIBLE = 3,
				/// <summary>
				/// The value 256 matches status bit 0x0100, which OnDeviceValueRWError treats as a
				/// timeout.
				/// </summary>
				TIMEOUT = 256
			}
			public InternalErrorType internalError;
			public StorageStatus.Error error; 
			/// <summary>
			/// A zero size counts only after a successful parse, because FromByteArray sets
			/// NO_ERROR. A default FsSpan (internalError UNKNOWN, size 0) therefore does not ask
			/// for formatting on size alone.
			/// </summary>
			public bool RequiresFormatting()
			{
				return 
					(this.error == StorageStatus.Error.SPAN_ERROR_INV_LUN_NFO ||
					(this.internalError == InternalErrorType.NO_ERROR &&
					this.Size == 0) ||
					this.error == StorageStatus.Error.HD_PMM_ERROR_LUN_LOCK);
			}
			public bool RequiresMigration()
			{
				return this.error == StorageStatus.Error.SPAN_ERROR_OLD_LUN_NFO;
			}
	
			/// <summary>
			/// Bytes 0-3 hold the converted address. Byte 4 holds the target index, or the
			/// discovery index for other storage types. Byte 5 holds the lun, or the fixed value 1.
			/// </summary>
			public static byte[] GetRequest(StorageList.StorageDescriptor d)
			{				
				byte[] b = new byte[len];
				if(d.type == StorageList.StorageDescriptor.StorageType.ISCSI)
				{
					ConvertArray.ToUInt32Arr(d.ipAddress).CopyTo(b, 0);
					b[4] = d.targetIdx;
					b[5] = d.lun;
				}
				else if (d.type == StorageList.StorageDescriptor.StorageType._MICRO_VRM)
				{
					ConvertArray.ToUInt32Arr(d._microVrmIp).CopyTo(b, 0);
					b[4] = d.targetIdx;
					b[5] = d.lun;
				}
				else
				{
					const uint nullip = 0x7F000001;
					ConvertArray.ToUInt32Arr(nullip).CopyTo(b, 0);
					b[4] = d._discoveryIdx;
					b[5] = 1;
				}
				return b;
			}
			/// <summary>
			/// Reads the count as 2 bytes at offset 6 and the size as 4 bytes at offset 8, so the
			/// reply must be at least 12 bytes; error is left at its default.
			/// </summary>
			public static FsSpan FromByteArray(byte[] data)
			{
				FsSpan span = new FsSpan();
				span.spanCnt = ConvertArray.ToUInt16(data, 6);
				span.spanSize = ConvertArray.ToUInt32(data, 8);
				span.internalError = InternalErrorType.NO_ERROR;
				return span;
			}
		}
		public delegate void FsSpanReadDoneHandler(FsSpanReader sender, bool success, StorageList.StorageDescriptor desc);

		private IDevice m_device;
		public event FsSpanReadDoneHandler FsSpanReadDone;

		public FsSpanReader(IDevice device)
		{
			this.m_device = device;
		}
		public void ReadSpan(StorageList.StorageDescriptor d)
		{
			ReadSpan(m_device, d);
		}
		/// <summary>
		/// Only these statuses trigger a device read. Any other status marks the span NOT_POSSIBLE
		/// and raises the event synchronously with success true, so handlers must inspect
		/// internalError rather than the success flag.
		/// </summary>
		public void ReadSpan(IDevice device, StorageList.StorageDescriptor d)
		{
			// readOffline only for iscsi manually added
			if (d.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.ONLINE ||
				d.mgrStatus == StorageList.StorageDescriptor.ManagerStatus._MICRO_VRM ||
				d.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.ERROR ||
				(d.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.OFFLINE && 
				d.type == StorageList.StorageDescriptor.StorageType.ISCSI) )
			{
				// The descriptor travels as the tag, so several reads in flight each update their
				// own descriptor without shared reader state.
				ValueOptions vo = new ValueOptions(new Device.ValueResponseEvent(OnValueResponse), d);
				vo.ReadTimeout = FsSpan.TIMEOUT;

				byte[] request = FsSpan.GetRequest(d);
				device.ReadDeviceValue(RecordingManager.RTP_FS_SPAN, 0x0000, request, RcppDataType.POctet, vo);
			}
			else
			{
				d.fsSpan.internalError = FsSpan.InternalErrorType.NOT_POSSIBLE;
				if (FsSpanReadDone != null)
				{
					FsSpanReadDone(this, true, d);
				}
			}
		}

		/// <summary>
		/// success is always reported as true; a null val means the read failed and the outcome is
		/// recorded in d.fsSpan instead.
		/// </summary>
		private void OnValueResponse(string id, object val, ValueOptions vo)
		{
			StorageList.StorageDescriptor d = vo.Tag as StorageList.StorageDescriptor;
			if(d != null)
			{
				if(val == null)
				{
					OnDeviceValueRWError(d, vo);
				}
				else
				{
					// Replaces the whole struct, so an error from an earlier read is cleared.
					d.fsSpan = FsSpan.FromByteArray((byte[])val);
				}
			}	
			if (FsSpanReadDone != null)
			{
				FsSpanReadDone(this, true, d);
			}
		}

		private void OnDeviceValueRWError(StorageList.StorageDescriptor d, ValueOptions vo)
		{
			// Example: Status 0x01F0 sets TIMEOUT and leaves error untouched; Status 0x00F0 stores
			// error 0xF0 and marks SPECIFIC.
			if((vo.Status & 0x0100) != 0)
			{
				d.fsSpan.internalError = FsSpan.InternalErrorType.TIMEOUT;
			}
			else
			{
				if((vo.Status & 0x00FF) == 0x00F0)
				{
					d.fsSpan.error = (StorageStatus.Error)((byte)(vo.Status & 0x00FF));
				}
				else
				{
					d.fsSpan.error = (StorageStatus.Error)((byte)vo.Status);
				}
				d.fsSpan.internalError = FsSpan.InternalErrorType.SPECIFIC;
			}
		}
	}
}
