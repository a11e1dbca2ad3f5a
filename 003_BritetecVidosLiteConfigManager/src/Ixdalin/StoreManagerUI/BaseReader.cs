using System;
using System.Linq;

namespace Ixdalin.StoreManagerUI
{
    /// <summary>
    /// Base class for class reading the configuration data from the storage drive.
    /// </summary>
    public abstract class BaseReader
    {
        /// <summary>
        /// Set once by the constructor; derived readers read it through RequestType.
        /// </summary>
        protected RequestTypes m_requestType;
        protected Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration.StorageValidation m_validator;

        /// <summary>
        /// Hidden so that every reader has to be built with a request type and a validator.
        /// </summary>
        private BaseReader()
        {
        }

        /// <summary>
        /// The validator is only stored here and handed out through Validator.
        /// </summary>
        public BaseReader(RequestTypes requestType, Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration.StorageValidation validator)
        {
            m_requestType = requestType;
            m_validator = validator;
        }

        public Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration.StorageValidation Validator
        {
            get { return m_validator; }
        }

        public RequestTypes RequestType
        {
            get { return m_requestType; }
        }

        #region Public methods
        /// <summary>
        /// Function for triggering of datachanged event
        /// </summary>
        public virtual void ChangeData(ValueType type, IscsiStorageLogicalDrive storage)
        {
            // Raising the event with no subscribers is a no-op, so a reader may report data before
            // anyone listens.
            if (DataChanged != null)
                DataChanged(this, type, storage);
        }

        /// <summary>
        /// Function for triggering of statuschanged event
        /// </summary>
        public void ChangeStatus(StatusType status)
        {
            // As with ChangeData, the event is only raised when there is at least one subscriber.
            if (StatusChanged != null)
                StatusChanged(this, status);
        }

        /// <summary>
        /// Function to signalize the reader to stop reading
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Tells the reader to start reading.
        /// </summary>
        public abstract void Run();
        #endregion

        #region Events
        /// <summary>
        /// Event raised when newly generated data is available
        /// </summary>
        public event DataChangedHandler DataChanged;

        /// <summary>
        /// Event raised when status changed
        /// </summary>
        public event StatusMessageHandler StatusChanged;
        #endregion
    }
}
