/*
 * Base for readers that fetch a storage system's capacity; it fixes the request type to
 * BaseInformation, keeps a connect flag for subclasses to set, and reports results as
 * ISCSI_Capacity data.
 */
using System;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration;

namespace Ixdalin.StoreManagerUI
{
	public abstract class CapacityReader : BaseReader
	{
		protected bool m_connectSuccess;

		public CapacityReader(StorageValidation validator)
			: base(RequestTypes.BaseInformation, validator)
		{
		}

		public bool ConnectSuccess
		{
			get { return m_connectSuccess; }
		}

		public void ChangeData(IscsiStorageLogicalDrive storage)
		{
			base.ChangeData(ValueType.ISCSI_Capacity, storage);
		}
	}
}
