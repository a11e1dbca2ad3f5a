/*
 * Turns binary payloads read from a device into certificate-related objects and into ValueViewItem
 * trees for display. ConfCertificateList walks a buffer of length-prefixed entries. Each
 * ConfCertificateListItem constructor consumes one entry, and entries that share a label are
 * merged. A list item can later fetch its full certificate from the device: GetCertificateAsync
 * issues one ReadDeviceValue with a tag collection, CertLoaded receives the bytes and completes a
 * shared TaskCompletionSource, and the X509Certificate2 getters decode and cache the result. The
 * remaining classes each decode one fixed or tagged payload in their constructor or Set method and
 * expose read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite.ConfigManager.ConfCertificate;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using System.Threading.Tasks;


namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds the parsed entries of a certificate list payload, one per distinct entry label.
    /// VVItems is empty because GetValueViewItems builds its tree by hand.
    /// </summary>
    public class ConfCertificateList : List<ConfCertificateListItem>, IValueView, IReflectionAware
    {
        public string[,] VVItems
        {
            get { return new string[0, 0]; }
        }

        /// <summary>
        /// Parses the payload with no device, so items built here cannot load their certificate
        /// from a device. Each entry becomes an expanded node named by its position, such as " [0]"
        /// and " [1]", with its fields as children. Protection is shown through
        /// ConvertArray.ToBinAscii.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfCertificateList certList = new ConfCertificateList(value, null);
            List<ValueViewItem> items = new List<ValueViewItem>();

            int i = 0;
            foreach (ConfCertificateListItem cert in certList)
            {
                ValueViewItem vvi = new ValueViewItem(String.Format(" [{0}]", i), "");
                vvi.Expand = true;
                vvi.Nodes = new List<ValueViewItem>();
                vvi.Nodes.Add(new ValueViewItem("Entry Label", cert.EntryLabel));
                vvi.Nodes.Add(new ValueViewItem("Entry Type", EnumTools.GetStringSetFlagsFromIntEnumValue<ListEntryTypeEn>(cert.EntryType, ',')));
                vvi.Nodes.Add(new ValueViewItem("Subject Common Name", cert.SubjectCommonName));
                vvi.Nodes.Add(new ValueViewItem("Protection", ConvertArray.ToBinAscii(cert.Protection)));
                vvi.Nodes.Add(new ValueViewItem("Issuer Common Name", cert.IssuerCommonName));
                vvi.Nodes.Add(new ValueViewItem("Not After", cert.NotAfterHR));
                vvi.Nodes.Add(new ValueViewItem("Is Trusted Certificate", cert.IsTrustedCertificate));

                items.Add(vvi);
                ++i;
            }

            return items;
        }

        /// <summary>
        /// A null buffer, or one shorter than 4 bytes, leaves the list empty because no entry
        /// header fits.
        /// </summary>
        public ConfCertificateList(byte[] arr, Resources.Devices.IDevice device)
        {
            if (arr == null || arr.Length < 4)
                return;
            int idx = 0;

            // Each item constructor advances idx through the ref argument. On a malformed length
            // it sets idx to arr.Length, which ends this loop.
            while (idx < arr.Length)
            {
                ConfCertificateListItem certItem = new ConfCertificateListItem(arr, ref idx, device);
                bool certFound = false;

                // An entry whose label is already present is merged rather than added: the type
                // flags are OR-ed, and the subject name is filled only if it is still empty. For
                // example, a Certificate entry and a PrivateKey entry with the same label become
                // one item with both flags, which IsTrustedCertificate then reports as false.
                foreach (ConfCertificateListItem cert in this)
                {
                    if (cert.EntryLabel == certItem.EntryLabel)
                    {
                        cert.EntryType |= certItem.EntryType;

                        if (String.IsNullOrEmpty(cert.SubjectCommonName))
                            cert.SubjectCommonName = certItem.SubjectCommonName;

                        certFound = true;
                        break;
                    }
                }
                if (!certFound)
                    Add(certItem);
            }
        }

        /// <summary>
        /// True only when the Certificate flag is set and the PrivateKey flag is not.
        /// </summary>
        public static bool IsTrustedCertificate(ListEntryTypeEn entryType)
        {
            return entryType.HasFlag(ListEntryTypeEn.Certificate) && !entryType.HasFlag(ListEntryTypeEn.PrivateKey);
        }

        /// <summary>
        /// True if any of the three generation or decryption progress flags is set.
        /// </summary>
        public static bool IsInProgress(ListEntryTypeEn entryType)
        {
            return entryType.HasFlag(ListEntryTypeEn.CertificateGenerationInProgress) || entryType.HasFlag(ListEntryTypeEn.SigningRequestGenerationInProgress) || entryType.HasFlag(ListEntryTypeEn.KeyDecryptionInProgress);
        }
    }

    /// <summary>
    /// One entry of the certificate list, built either from a binary entry or from an
    /// X509Certificate2. In the binary case it keeps the device so the full certificate can be read
    /// later.
    /// </summary>
    public class ConfCertificateListItem
    {
        private string m_issuerCommonName = "";
        public string IssuerCommonName
        {
            // For signing request entries the stored issuer is ignored and the text from
            // Certificates.csr is returned. Parsed or assigned issuer values therefore show only
            // for other entry types.
            get
            {
                if (IsCSR()) return Britetec.VidosLite.ConfigManager.Certificates.Certificates.csr;
                return m_issuerCommonName;
            }
            set { m_issuerCommonName = value; }
        }

        public string EntryLabel = "";
        public ListEntryTypeEn EntryType;
        public byte[] Protection;
        public string SubjectCommonName = "";
        public string NotAfter = "";

        /// <summary>
        /// Cache of the decoded certificate, set by the X509 constructor or by the loaders below.
        /// Once it is set, neither loader contacts the device again.
        /// </summary>
        private X509Certificate2 m_509Cert2;
        public bool IsTrustedCertificate { get { return ConfCertificateList.IsTrustedCertificate(EntryType); } }

        /// <summary>
        /// Returns the cached certificate at once, which is null on the first call while loading
        /// starts in the background. The callback, and so onLoaded, runs only from CertLoaded as
        /// the Tag of a device read that this call started. It is not invoked when a
        /// ConfCertificate is already loaded or a read is already pending. Decoding errors are
        /// swallowed and leave the cache null.
        /// </summary>
        public X509Certificate2 GetX5092Certificate(Action<X509Certificate2> onLoaded = null)
        {
            if (m_509Cert2 == null && IsCert())
            {
                Action<ConfCertificate> cb = cert =>
                {
                    if (cert != null && !string.IsNullOrEmpty(cert.Certificate))
                    {
                        try
                        {
                            m_509Cert2 = new X509Certificate2(Certificates.KeyStoreGUI.FromBase64(cert.Certificate));
                            if (m_509Cert2 != null && onLoaded != null)
                                onLoaded(m_509Cert2);
                        }
                        catch (Exception)
                        {
                        }
                    }
                };

                // Not awaited; any result reaches this method only through cb.
                GetCertificateAsync(cb);
            }
            return m_509Cert2;
        }

        /// <summary>
        /// Awaits the ConfCertificate and decodes it on the thread pool through Task.Run. Awaiting
        /// t rethrows decoding errors so the catch can swallow them, which leaves null as the
        /// result. Entries without the Certificate flag return the cache, which is null unless the
        /// X509 constructor set it.
        /// </summary>
        public async Task<X509Certificate2> GetX5092CertificateAsync()
        {
            if (m_509Cert2 == null && IsCert())
            {
                var cert = await GetCertificateAsync();

                if (cert != null && !string.IsNullOrEmpty(cert.Certificate))
                {
                    try
                    {
                        var t = Task.Run(() =>
                        {
                            m_509Cert2 = new X509Certificate2(Certificates.KeyStoreGUI.FromBase64(cert.Certificate));
                        });
                        await t;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return m_509Cert2;
        }

        /// <summary>
        /// Raw certificate payload once it has been read, or an empty one when there is no device.
        /// GetCertificateAsync returns it directly when it is set.
        /// </summary>
        ConfCertificate Certificate;
        public Certificates.Certificates.CertificateValueContainer GuiCertContainer;

        /// <summary>
        /// Callback of the device read started in GetCertificateAsync. Certificate is stored before
        /// the task completes, so later calls return it without a new read. The task is then
        /// completed with TrySetResult, and after that the Action passed as the ValueOptions Tag is
        /// invoked.
        /// </summary>
        private void CertLoaded(string id, object val, ValueOptions vo)
        {
            Certificate = new ConfCertificate((byte[])val);

            if (m_tcs != null)
                m_tcs.TrySetResult(Certificate);

            Action<ConfCertificate> cb = vo.Tag as Action<ConfCertificate>;

            if (cb != null)
                cb(Certificate);
        }

        /// <summary>
        /// Created once and shared by every caller waiting on the same read, so overlapping
        /// GetCertificateAsync calls issue a single device request.
        /// </summary>
        TaskCompletionSource<ConfCertificate> m_tcs = null;
        Resources.Devices.IDevice m_device;

        /// <summary>
        /// Without a device the result is an empty ConfCertificate built from a zero-length array,
        /// returned at once. Otherwise the first call creates m_tcs and, for entries flagged
        /// Certificate or SigningRequest, requests the entry from the device. Every call then
        /// awaits the same task, and reading Result no longer blocks once that await finishes.
        /// </summary>
        public async Task<ConfCertificate> GetCertificateAsync(Action<ConfCertificate> onLoaded = null)
        {
            if (m_device == null)
            {
                Certificate = new ConfCertificate(new byte[0]);
            }

            if (Certificate != null)
                return Certificate;

            if (m_tcs == null)
            {
                m_tcs = new TaskCompletionSource<ConfCertificate>();

                if (EntryType.HasFlag(ListEntryTypeEn.Certificate) || EntryType.HasFlag(ListEntryTypeEn.SigningRequest))
                {
                    // The request names the entry by its label in tag 0, puts 0 in tag 1, and adds
                    // tag 3 holding the first pemTypes flag the entry carries.
                    ConfTagCollection tagCollection = new ConfTagCollection();
                    tagCollection.AddTag((ushort)0, this.EntryLabel);
                    tagCollection.AddTag((ushort)1, 0u);

                    foreach (ListEntryTypeEn pType in pemTypes)
                    {
                        if (EntryType.HasFlag(pType))
                        {
                            tagCollection.AddTag((ushort)3, (uint)pType);
                            break;
                        }
                    }
                    // Passing onLoaded as the ValueOptions tag is how CertLoaded finds the
                    // caller's callback.
                    ValueOptions vo = new ValueOptions(CertLoaded, onLoaded);
                    vo.ReadTimeout = 10000;

                    m_device.ReadDeviceValue((Britetec.RcpPlus.OpCode)0x0BE90C30, 0, tagCollection.GetArray(), RcppDataType.POctet, vo);
                }
            }
            await m_tcs.Task;

            return m_tcs.Task.Result;
        }

        /// <summary>
        /// Order matters here. An entry flagged as both Certificate and SigningRequest is requested
        /// as Certificate, because the loop in GetCertificateAsync stops at the first match.
        /// </summary>
        private static ListEntryTypeEn[] pemTypes = {
            ListEntryTypeEn.Certificate,
            ListEntryTypeEn.SigningRequest,
        };

        /// <summary>
        /// Empty for signing requests; otherwise NotAfter is shown as month.day.year.
        /// </summary>
        public string NotAfterHR
        {
            get
            {
                if (IsCSR()) return String.Empty;

                return GetNotAfterHR(NotAfter);
            }
        }

        /// <summary>
        /// Converts the expiry to UTC and formats it as yyMMddHHmmss followed by the literal
        /// character Z, 13 characters in all. GetNotAfterHR and GetKey rely on this layout.
        /// </summary>
        public static string GetNotAfter(X509Certificate2 cert)
        {
            return cert.NotAfter.ToUniversalTime().ToString("yyMMddHHmmssZ");
        }

        /// <summary>
        /// Needs at least the 12 digits of the yyMMddHHmmss part, and shorter input yields an empty
        /// string. Characters 0-1 are the year, 2-3 the month and 4-5 the day. They are rearranged
        /// as month.day.20year, so the century is always taken as 20 and the time part is ignored.
        /// </summary>
        public static string GetNotAfterHR(string notAfter)
        {
            if (notAfter.Length < 12)
                return "";

            string md = notAfter.Substring(2, 2);
            string dd = notAfter.Substring(4, 2);
            string yy = notAfter.Substring(0, 2);
            return String.Format("{0}.{1}.20{2}", md, dd, yy);
        }

        /// <summary>
        /// Builds an item from a certificate already in hand. The certificate is cached, so
        /// GetX5092Certificate returns it with no device read, and NotAfter takes the GetNotAfter
        /// layout.
        /// </summary>
        public ConfCertificateListItem(string label, ListEntryTypeEn type, X509Certificate2 cert)
        {
            EntryLabel = label;
            EntryType = type;
            m_509Cert2 = cert;
            SubjectCommonName = cert.GetNameInfo(X509NameType.SimpleName, false);
            IssuerCommonName = cert.GetNameInfo(X509NameType.SimpleName, true);
            NotAfter = GetNotAfter(cert);
        }

        /// <summary>
        /// Reads one entry starting at index and leaves index just past it. An entry starts with a
        /// 2-byte length, which counts the header itself, and a 2-byte tag that must be 0. The
        /// bytes up to index + length are a sequence of field tags. For example, an entry at index
        /// 10 with length 40 has its fields parsed from 14 to 50, and the next entry starts at 50.
        /// </summary>
        public ConfCertificateListItem(byte[] arr, ref int index, Resources.Devices.IDevice device)
        {
            m_device = device;
            // The length is read only when a full 4-byte header fits; otherwise entryLen is 0 and
            // fails the check below. A length under 4, or one running past the buffer, moves index
            // to the end so the caller stops.
            int entryLen = index + 4 <= arr.Length ? Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, index) : 0;
            if (entryLen < 4 || entryLen > arr.Length - index)
            {
                // format not valid
                index = arr.Length;
                return;
            }
            int indexEnd = index + entryLen;
            index += 2;

            ListTagEn tag = (ListTagEn)Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, index);
            index += 2;

            // A non-zero entry tag leaves the item with its default fields, and index has moved
            // only past the 4-byte header.
            if (tag != 0)
            {
                // format not valid
                return;
            }

            ParseTags(arr, index, indexEnd);
            index = indexEnd;
        }

        /// <summary>
        /// Identity of a certificate as subject_issuer_expiry. It uses the same pieces as GetKey
        /// but has no label suffix.
        /// </summary>
        public static string GetKeyFromCert(X509Certificate2 cert)
        {
            return String.Format("{0}_{1}_{2}"
                , cert.GetNameInfo(X509NameType.SimpleName, false)
                , cert.GetNameInfo(X509NameType.SimpleName, true)
                , GetNotAfter(cert));
        }

        /// <summary>
        /// Signing requests and entries without a subject name are identified by their label alone.
        /// Otherwise the key is subject_issuer_notafter, and unless EntryLabel is null the label is
        /// appended after another underscore. The result then differs from GetKeyFromCert for the
        /// same certificate.
        /// </summary>
        public string GetKey()
        {
            if (IsCSR() || string.IsNullOrEmpty(SubjectCommonName))
            {
                return EntryLabel;
            }

            string key = String.Format("{0}_{1}_{2}"
                , SubjectCommonName
                , IssuerCommonName
                , NotAfter);

            if (EntryLabel != null)
            {
                return String.Format("{0}_{1}", key, EntryLabel);
            }

            return key;
        }

        /// <summary>
        /// Treats an entry as a signing request both while it is one and while one is being
        /// generated.
        /// </summary>
        private bool IsCSR()
        {
            return (EntryType & ListEntryTypeEn.SigningRequest) != 0 || (EntryType & ListEntryTypeEn.SigningRequestGenerationInProgress) != 0;
        }

        /// <summary>
        /// Compares against the whole flag value instead of testing for any non-zero bit.
        /// </summary>
        private bool IsCert()
        {
            return (EntryType & ListEntryTypeEn.Certificate) == ListEntryTypeEn.Certificate;
        }

        /// <summary>
        /// Walks the field tags between index and indexEnd. Each field starts with a 2-byte length,
        /// which includes the 4-byte header, and a 2-byte tag. Parsing stops at the first length
        /// under 4 or past indexEnd, keeping the fields read so far.
        /// </summary>
        private void ParseTags(byte[] arr, int index, int indexEnd)
        {
            while (index + 4 <= indexEnd)
            {
                int tagLen = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, index);

                if (tagLen < 4 || tagLen > indexEnd - index)
                    return;

                index += 2;

                ListTagEn tag = (ListTagEn)Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, index);
                index += 2;

                // Evaluated for every field. Whether names are read as signing request data
                // therefore depends on a Type field appearing earlier in the entry, since before
                // that EntryType still holds its default.
                bool isCSR = IsCSR();

                // Signing request text defaults to little-endian UTF-16 and other text to
                // big-endian UTF-16. A zero first payload byte switches to big-endian, because a
                // character below 256 encoded big-endian starts with 0, for example 'A' as 00 41.
                // The length check above keeps arr[index] inside the field.
                var encoding = isCSR ? System.Text.Encoding.Unicode : System.Text.Encoding.BigEndianUnicode;
                if (tagLen > 4 && arr[index] == 0)
                {
                    encoding = System.Text.Encoding.BigEndianUnicode;
                }

                switch (tag)
                {
                    case ListTagEn.EntryLabel:
                        EntryLabel = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToString(arr, index, tagLen - 4);
                        break;

                    case ListTagEn.Type:
                        // Type needs at least 4 payload bytes; a shorter field leaves EntryType
                        // unchanged.
                        if (tagLen - 4 >= 4)
                            EntryType = (ListEntryTypeEn)Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, index);
                        break;

                    case ListTagEn.SubjectCommonName:
                        SubjectCommonName = encoding.GetString(arr, index, tagLen - 4);
                        break;

                    case ListTagEn.Protection:
                        // Protection is copied raw, one byte per payload byte, and a field of
                        // length 4 gives an empty array.
                        Protection = new byte[tagLen - 4];
                        ConvertArray.Copy(ref Protection, 0, tagLen - 4, arr, index);
                        break;

                    case ListTagEn.IssuerCommonName:
                        // Signing requests skip the issuer and expiry fields, since
                        // IssuerCommonName and NotAfterHR substitute their own values for them.
                        if (isCSR)
                            break;
                        IssuerCommonName = encoding.GetString(arr, index, tagLen - 4);
                        break;

                    case ListTagEn.NotAfter:
                        if (!isCSR)
                            NotAfter = encoding.GetString(arr, index, tagLen - 4);
                        break;
                }

                // Every field, known or not, is skipped by its payload length, so unknown tags are
                // passed over.
                index += (tagLen - 4);
            }
        }

        #region value_view
        /// <summary>
        /// Looks up a translation of the format string, using this class name as the context.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("ConfCertificateListItem", text);
        }

        /// <summary>
        /// The subject and issuer parts are left out when empty. The issuer is read through its
        /// getter, so signing requests show the Certificates.csr text instead of a parsed value.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(tr("entry label: {0}"), EntryLabel);
            sb.Append(", ");
            sb.AppendFormat(tr("entry type: {0}"), EnumTools.GetStringSetFlagsFromIntEnumValue<ListEntryTypeEn>(EntryType, ','));
            sb.Append(", ");
            if (!string.IsNullOrEmpty(SubjectCommonName))
            {
                sb.AppendFormat(tr("subject common name: {0}"), SubjectCommonName);
                sb.Append(", ");
            }
            if (!String.IsNullOrEmpty(IssuerCommonName))
            {
                sb.AppendFormat(tr("issuer common name: {0}"), IssuerCommonName);
                sb.Append(", ");
            }
            sb.AppendFormat(tr("not after: {0}"), NotAfterHR);
            sb.Append(", ");
            sb.AppendFormat(tr("is trusted: {0}"), IsTrustedCertificate);

            return sb.ToString();
        }
        #endregion

    }

    /// <summary>
    /// Fixed-layout options payload read through ConfBase. VVItems pairs each display label with
    /// the name of the property RcppValueView.Get reads for it.
    /// </summary>
    public class ConfCertificateOptions : ConfBase, IValueView, IReflectionAware
    {
        public string[,] VVItems
        {
            get
            {
                return new string[,] { 
					{ "Max Label Length", "MaxLabelLength" },
					{ "Certificate Store Support", "CertificateStoreSupport" }
				};
            }
        }

        static public List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfCertificateOptions csf = new ConfCertificateOptions(value);
            return RcppValueView.Get(typeof(ConfCertificateOptions), csf);
        }

        /// <summary>
        /// Four bytes at offset 0, read in the ByteOrder.MfOrder4321 order.
        /// </summary>
        public int MaxLabelLength
        {
            get
            {
                return GetInt(0, 4, ByteOrder.MfOrder4321);
            }
        }

        /// <summary>
        /// Flag taken from the byte at offset 4, as ConfBase.GetBool decodes it.
        /// </summary>
        public bool CertificateStoreSupport
        {
            get
            {
                return GetBool(4);
            }
        }

        public ConfCertificateOptions(byte[] arr)
            : base(arr)
        {
        }
    }

    /// <summary>
    /// Adds nothing to ConfTagCollection; it only gives the request its own type.
    /// </summary>
    public class ConfCertificateRequest : ConfTagCollection
    {
        public ConfCertificateRequest()
        {
        }
    }

    /// <summary>
    /// Decodes the certificate request capabilities: four counts, then key type and command type
    /// records, then a password length.
    /// </summary>
    public class ConfCertificateRequestOptions : IValueView, IReflectionAware
    {
        private int m_maxLabelLength;
        private int m_maxIPStringLength;
        private int m_numberOfSupportedKeyTypes;
        private List<ConfItemIntIdAndStringVal> m_keyType = new List<ConfItemIntIdAndStringVal>();

        private int m_numberOfSupportedCmdTypes;
        private List<ConfItemIntIdAndStringVal> m_cmdType = new List<ConfItemIntIdAndStringVal>();

        private int m_maxPasswordLength;

        public string[,] VVItems
        {
            get { return new string[0, 0]; }
        }

        /// <summary>
        /// Lists the scalar values first, then one expanded group each for key types and command
        /// types. Every record sits under an index node holding its ID and value.
        /// </summary>
        static public List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfCertificateRequestOptions csf = new ConfCertificateRequestOptions(value);

            List<ValueViewItem> items = new List<ValueViewItem>();

            items.Add(new ValueViewItem("Max Label Length", csf.MaxLabelLength));
            items.Add(new ValueViewItem("Max IP String Length", csf.MaxIPStringLength));
            items.Add(new ValueViewItem("Number Of Supported Key Types", csf.NumberOfSupportedKeyTypes));
            items.Add(new ValueViewItem("Number Of Supported Cmd Types", csf.NumberOfSupportedCmdTypes));
            items.Add(new ValueViewItem("Max Password Length", csf.MaxPasswordLength));

            int i = 0;
            ValueViewItem vvi = new ValueViewItem("Key Types", "");
            vvi.Nodes = new List<ValueViewItem>();
            vvi.Expand = true;
            items.Add(vvi);
            foreach (ConfItemIntIdAndStringVal val in csf.KeyType)
            {
                ValueViewItem vvi2 = new ValueViewItem(String.Format(" [{0}]", i), "");
                vvi2.Nodes = new List<ValueViewItem>();
                vvi2.Nodes.Add(new ValueViewItem("ID", val.ID));
                vvi2.Nodes.Add(new ValueViewItem("Key Type", val.Value));
                vvi.Nodes.Add(vvi2);
                ++i;
            }

            i = 0;
            vvi = new ValueViewItem("Cmd Types", "");
            vvi.Nodes = new List<ValueViewItem>();
            vvi.Expand = true;
            items.Add(vvi);
            foreach (ConfItemIntIdAndStringVal val in csf.CmdType)
            {
                ValueViewItem vvi2 = new ValueViewItem(String.Format(" [{0}]", i), "");
                vvi2.Nodes = new List<ValueViewItem>();
                vvi2.Nodes.Add(new ValueViewItem("ID", val.ID));
                vvi2.Nodes.Add(new ValueViewItem("Cmd Type", val.Value));
                vvi.Nodes.Add(vvi2);
                ++i;
            }

            return items;
        }

        public int MaxLabelLength
        {
            get
            {
                return m_maxLabelLength;
            }
        }

        public int MaxIPStringLength
        {
            get
            {
                return m_maxIPStringLength;
            }
        }

        public int NumberOfSupportedKeyTypes
        {
            get
            {
                return m_numberOfSupportedKeyTypes;
            }
        }

        public int NumberOfSupportedCmdTypes
        {
            get
            {
                return m_numberOfSupportedCmdTypes;
            }
        }

        public List<ConfItemIntIdAndStringVal> KeyType
        {
            get
            {
                return m_keyType;
            }
        }

        public List<ConfItemIntIdAndStringVal> CmdType
        {
            get
            {
                return m_cmdType;
            }
        }

        public int MaxPasswordLength
        {
            get
            {
                return m_maxPasswordLength;
            }
        }

        public ConfCertificateRequestOptions(byte[] arr)
        {
            Set(arr);
        }

        /// <summary>
        /// Buffers under 16 bytes leave every value at 0 and both lists empty. The four header
        /// integers are read at offsets 0, 4, 8 and 12.
        /// </summary>
        public void Set(byte[] arr)
        {
            if (arr == null || arr.Length < 16)
                return;
            int idx = 0;
            m_maxLabelLength = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, idx);
            idx += 4;
            m_maxIPStringLength = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, idx);
            idx += 4;
            m_numberOfSupportedKeyTypes = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, idx);
            idx += 4;
            m_numberOfSupportedCmdTypes = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, idx);
            idx += 4;

            // The counts come from the payload, so each record is read only while 68 bytes remain,
            // and on short data the lists can hold fewer records than the counts say. Records are
            // appended to the existing lists, so a second Set adds to them. For example, two key
            // types and one command type take 16 + 3 × 68 = 220 bytes, with the password length at
            // bytes 220 to 223.
            for (int i = 0; i < m_numberOfSupportedKeyTypes; ++i)
            {
                if (idx + 68 > arr.Length)
                    break;
                m_keyType.Add(new ConfItemIntIdAndStringVal(arr, ref idx, 64));
            }

            for (int i = 0; i < m_numberOfSupportedCmdTypes; ++i)
            {
                if (idx + 68 > arr.Length)
                    break;
                m_cmdType.Add(new ConfItemIntIdAndStringVal(arr, ref idx, 64));
            }
            // Optional trailing value. If fewer than 4 bytes remain it keeps its previous value,
            // which is 0 on a fresh object.
            if (idx + 4 <= arr.Length)
                m_maxPasswordLength = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, idx);
        }
    }

    /// <summary>
    /// Decodes a tagged progress payload into a request type, a status, and the old and new labels.
    /// </summary>
    public class ConfCertificateRequestProgress : IValueView, IReflectionAware
    {
        private ConfCertificateRequestProgressTypeEn m_type = ConfCertificateRequestProgressTypeEn.None;
        private ConfCertificateRequestProgressStatusEn m_status = ConfCertificateRequestProgressStatusEn.None;
        private string m_label = "";
        private string m_newLabel = "";

        public string[,] VVItems
        {
            get
            {
                return new string[,] { 
					{ "Type", "Type" },
					{ "Status", "Status" },
					{ "Label", "Label" },
					{ "New Label", "NewLabel" },
				};
            }
        }

        static public List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfCertificateRequestProgress csf = new ConfCertificateRequestProgress(value);
            return RcppValueView.Get(typeof(ConfCertificateRequestProgress), csf);
        }

        public ConfCertificateRequestProgressTypeEn Type
        {
            get
            {
                return m_type;
            }
        }

        public ConfCertificateRequestProgressStatusEn Status
        {
            get
            {
                return m_status;
            }
        }

        public string Label
        {
            get
            {
                return m_label;
            }
        }

        public string NewLabel
        {
            get
            {
                return m_newLabel;
            }
        }

        public ConfCertificateRequestProgress(byte[] arr)
        {
            Set(arr);
        }

        /// <summary>
        /// Fewer than 4 bytes leaves the defaults: None for type and status, and empty labels.
        /// Otherwise tags are read one after another until ParseTag moves idx to or past the end.
        /// </summary>
        public void Set(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
                return;
            int idx = 0;

            do
            {
                ParseTag(arr, ref idx);
            }
            while (idx < arr.Length);
        }

        /// <summary>
        /// Reads one header, a 2-byte length followed by a 2-byte tag, then that tag's payload. Any
        /// read that would pass the buffer moves idx to the end, which stops Set.
        /// </summary>
        private void ParseTag(byte[] arr, ref int idx)
        {
            if (idx + 4 > arr.Length)
            {
                idx = arr.Length;
                return;
            }
            int len = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, idx);
            idx += 2;
            ConfCertificateRequestProgressTagEn tag = (ConfCertificateRequestProgressTagEn)Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, idx);
            idx += 2;
            switch (tag)
            {
                // This tag's payload is read as two 4-byte values, type then status. It advances 8
                // bytes whatever its length field says.
                case ConfCertificateRequestProgressTagEn.CommandTypeAndStatus:
                    if (idx + 8 > arr.Length)
                    {
                        idx = arr.Length;
                        return;
                    }
                    m_type = (ConfCertificateRequestProgressTypeEn)Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, idx);
                    idx += 4;
                    m_status = (ConfCertificateRequestProgressStatusEn)Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt32(arr, idx);
                    idx += 4;
                    break;
                case ConfCertificateRequestProgressTagEn.Label:
                    // Label lengths include the 4-byte header, so the text occupies len - 4 bytes,
                    // and a length of 4 yields an empty label.
                    if (len < 4 || len - 4 > arr.Length - idx)
                    {
                        idx = arr.Length;
                        return;
                    }
                    m_label = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToString(arr, idx, len - 4);
                    idx += (len - 4);
                    break;
                case ConfCertificateRequestProgressTagEn.NewLabel:
                    if (len < 4 || len - 4 > arr.Length - idx)
                    {
                        idx = arr.Length;
                        return;
                    }
                    m_newLabel = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToString(arr, idx, len - 4);
                    idx += (len - 4);
                    break;
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// Decodes a certificate usage payload: a usage ID followed by any number of certificate key
    /// labels.
    /// </summary>
    public class ConfCertificateUsage : IValueView, IReflectionAware
    {
        /// <summary>Tags of the certificate usage payload, as ConfTagCollection.AddTag takes them.</summary>
        public static class ConfTags
        {
            public const ushort ID = (ushort)ConfCertificateUsageTagEn.CertUsageID;
            public const ushort CertificateKeyLabel = (ushort)ConfCertificateUsageTagEn.CertificateKeyLabel;
        }

        private uint m_certUsageID;
        private List<string> m_certificateKeyLabel = new List<string>();

        public string[,] VVItems
        {
            get { return new string[0, 0]; }
        }

        /// <summary>
        /// Parses the payload, then reuses the overload that takes decoded settings.
        /// </summary>
        static public List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return GetValueViewItems(new ConfCertificateUsage(value));
        }

        /// <summary>
        /// ID is shown as eight hexadecimal digits, for example 42 as 0x0000002A. Each label gets
        /// its own expanded index node.
        /// </summary>
        static public List<ValueViewItem> GetValueViewItems(ConfCertificateUsage settings)
        {
            List<ValueViewItem> items = new List<ValueViewItem>();

            items.Add(new ValueViewItem("Cert Usage ID", String.Format("0x{0:X8}", settings.ID)));

            int i = 0;
            foreach (string str in settings.CertificateKeyLabel)
            {
                ValueViewItem vvi = new ValueViewItem(String.Format(" [{0}]", i), "");
                vvi.Expand = true;
                vvi.Nodes = new List<ValueViewItem>();
                vvi.Nodes.Add(new ValueViewItem("Certificate Key Label", str));

                items.Add(vvi);
                ++i;
            }

            return items;
        }

        public uint ID
        {
            get
            {
                return m_certUsageID;
            }
        }

        public List<string> CertificateKeyLabel
        {
            get
            {
                return m_certificateKeyLabel;
            }
        }

        public ConfCertificateUsage(byte[] arr)
        {
            Set(arr);
        }

        /// <summary>
        /// Payloads under 8 bytes, or whose tag at offset 2 is not 0, leave ID at 0 and the label
        /// list unchanged. The length at offset 0 is never read. ID is the 4-byte unsigned value at
        /// offset 4.
        /// </summary>
        public void Set(byte[] arr)
        {
            if (arr == null || arr.Length < 8)
                return;

            int idx = 2;
            if (Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, idx) != 0)
                return;
            idx += 2;

            m_certUsageID = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt32(arr, idx);
            idx += 4;

            // Labels follow as fields with a 2-byte length that includes the header and a tag that
            // must be 1. The first other tag or bad length ends the list, keeping the labels
            // already read. For example, a field of length 10 carries 6 bytes of label. Labels are
            // appended, so calling Set again adds to the list.
            while (idx + 4 <= arr.Length)
            {
                int len = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, idx);
                idx += 2;
                if (Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToInt16(arr, idx) != 1)
                    break;
                idx += 2;
                if (len < 4 || len - 4 > arr.Length - idx)
                    break;
                m_certificateKeyLabel.Add(Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToString(arr, idx, len - 4));
                idx += len - 4;
            }
        }
    }
}
