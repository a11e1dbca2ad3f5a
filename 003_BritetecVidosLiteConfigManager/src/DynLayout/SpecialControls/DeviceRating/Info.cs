using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Info holder base class
    /// </summary>
    public class Info : IInfo
    {
        #region Member Fields
        /// <summary>
        /// readonly flag, not supported yet
        /// </summary>
        protected bool m_readOnly = false;
        /// <summary>
        /// description of the service
        /// </summary>
        private Entry m_serviceInfo = null;
        /// <summary>
        /// method to define rating of the row
        /// </summary>
        private Func<Entry, DeviceRating> m_ratingMethod = null;
        /// <summary>
        /// Method used to create description of the machine state
        /// </summary>
        private Func<Entry, string> m_textMethod = null;
        #endregion

        #region Member Properties
        /// <summary>
        /// IInfo.RatingMethod, Delegate used to define rating of the row based on the values
        /// </summary>
        public Func<Entry, DeviceRating> RatingMethod { get => m_ratingMethod; set => m_ratingMethod = value; }
        /// <summary>
        /// IInfo.DisplayMethod
        /// </summary>
        public Func<Entry, string> DisplayMethod { get => m_textMethod; set => m_textMethod = value; }
        /// <summary>
        /// Value holder
        /// </summary>
        public Entry Entry { get => m_serviceInfo; set => m_serviceInfo = value; }
        /// <summary>
        /// IInfo.ReadOnly, reserved to indicate that field can be directly modified in the table (text box or checkbox), but normal rule is using (right click) dialog to update information
        /// 
        /// </summary>
        public bool ReadOnly { get => m_readOnly; set => m_readOnly = value; }
        /// <summary>
        /// IInfo.Multiple, flag to indicate that there are different values in different devices
        /// </summary>
        public virtual bool Multiple => false;
        /// <summary>
        /// Value used in single cell mode, value to propagate to devices (for services True, False, Multiple)
        /// </summary>
        public virtual string ValueString
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Stored delegate helps to translate information stored in the entry into readable form
        /// </summary>
        public virtual string DisplayString
        {
            get
            {
                if (DisplayMethod != null)
                {
                    return DisplayMethod(Entry);
                }
                return string.Empty;
            }
        }
        #endregion
        #region IInfo Members

        /// <summary>
        /// clears information
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// IInfo.Rating
        /// </summary>
        public DeviceRating Rating
        {
            get
            {
                // Rating is computed again on every read, so each read clears and rebuilds the
                // entry's warnings.
                if (m_ratingMethod != null)
                    return m_ratingMethod(Entry);
                return DeviceRating.Unknown;
            }
        }
        #endregion

    }
    /// <summary>
    /// state of the certificate validation
    /// </summary>
    public class CertificateInfo : Info
    {
        /// <summary>
        /// Initialized flag
        /// </summary>
        public bool Initialized = false;
        /// <summary>
        /// Number of existing certificates machines in the service list
        /// </summary>
        public int TotalCertificates = 0;
        /// <summary>
        /// Query method returning list of results
        /// </summary>
        public IReadOnlyCollection<ValidationResult> Results
        {
            get
            {
                // Returns a copy made under the lock, so callers can enumerate while OnValidated
                // keeps adding results.
                lock (this)
                {
                    return m_validationResults.Values.ToList().AsReadOnly();
                }
            }
        }
        /// <summary>
        /// Callback used to store results in the entry
        /// </summary>
        /// <param name="certificates"></param>
        /// <param name="trustLevel"></param>
        /// <param name="errorMessage"></param>
        public void OnValidated(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage)
        {
            // Empty or null collections are ignored; results are keyed by the thumbprint of the
            // first certificate, which is the server certificate.
            if (certificates == null || certificates.Count == 0)
            {
                return;
            }
            lock (this)
            {
                var res = new ValidationResult(certificates, trustLevel, errorMessage);
                // A repeated validation of the same certificate replaces the earlier result
                // instead of adding a second one.
                if (m_validationResults.ContainsKey(certificates[0].Thumbprint))
                {
                    m_validationResults[certificates[0].Thumbprint] = res;
                }
                else
                {
                    m_validationResults.Add(certificates[0].Thumbprint, res);
                }
            }
        }
        /// <summary>
        /// Stored validation information
        /// </summary>
        Dictionary<string, ValidationResult> m_validationResults = new Dictionary<string, ValidationResult>();
        /// <summary>
        /// Helper used to compose list of certificates that are sent for validation
        /// </summary>
        public List<string> ToBeValidated = new List<string>();

        /// <summary>
        /// Add server certificate to list for validation and sets the Initialized flag
        /// </summary>
        /// <param name="id"></param>
        public void AddToValidation(string id)
        {
            lock (this)
            {
                this.Initialized = true;
                // The same id is never queued twice.
                if (!ToBeValidated.Contains(id))
                {
                    ToBeValidated.Add(id);
                }
            }
        }
        /// <summary>
        /// clears informations, used under construction procedure
        /// </summary>
        public override void Reset()
        {
            // Initialized is cleared outside the lock, while AddToValidation sets it inside the
            // lock. ToBeValidated is not cleared here.
            this.Initialized = false;
            base.Reset();
            lock (this)
            {
                m_validationResults.Clear();
            }
        }
        /// <summary>
        /// Item of the validation results
        /// </summary>
        public class ValidationResult
        {
            public X509Certificate2Collection Certificates;
            public CMSecurity.TrustLevel TrustLevel;
            public string ErrorMessage;

            public ValidationResult(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage)
            {
                this.Certificates = certificates;
                TrustLevel = trustLevel;
                ErrorMessage = errorMessage;
            }
        }
    }
    /// <summary>
    /// Service status entry
    /// </summary>
    public class NetServiceInfo : Info
    {
        private ServiceStatusEnum m_value = ServiceStatusEnum.Unknown;
        /// <summary>
        /// used to access entry with specific to service
        /// </summary>
        protected ServiceEntry ServiceEntry => this.Entry as ServiceEntry;
        /// <summary>
        /// Status of the service in exsisting machines
        /// </summary>
        public ServiceStatusEnum Status
        {
            get
            {
                return m_value;
            }
            set
            {
                
                // Status accumulates across devices: the first value is taken as is, and a later
                // different value turns it into Multiple, which then stays until Reset. Example:
                // On, On gives On; On, Off gives Multiple.
                if (m_value == ServiceStatusEnum.Unknown)
                {
                    // An incoming Unknown leaves the status Unknown, so the next known value can
                    // still take its place.
                    m_value = value;
                }
                else if (m_value != value)
                {
                    m_value = ServiceStatusEnum.Multiple;
                }
            }
        }
        /// <summary>
        /// IInfo.Multiple
        /// </summary>
        public override bool Multiple => m_value == ServiceStatusEnum.Multiple;
        public override string ValueString
        {
            get
            {
                // Multiple and Unknown have no single value to propagate and give an empty string.
                if (m_value == ServiceStatusEnum.On)
                {
                    return bool.TrueString;
                }
                if (m_value == ServiceStatusEnum.Off)
                {
                    return bool.FalseString;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// IInfo.DisplayString
        /// </summary>
        public override string DisplayString => Text.FromStatus(this.Status);
        /// <summary>
        /// IInfo.Reset
        /// </summary>
        public override void Reset()
        {
            m_value = ServiceStatusEnum.Unknown;
        }
    }
}
