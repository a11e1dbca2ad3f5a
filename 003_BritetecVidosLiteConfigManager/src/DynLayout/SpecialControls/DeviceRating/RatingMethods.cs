/*
 * Holds the static rating rules that entries store as their RatingMethod, so Info.Rating reruns a
 * rule each time the rating is read. The rules combine the global SeciuritySettings (network type,
 * update and physical-access flags) with the entry's service status, its devices' values and its
 * certificate results. They return a DeviceRating and record explanations through AddWarning. Most
 * rules first call ClearWarning, so the warnings describe only the latest evaluation. The shared
 * helpers (tr, UnsafeMessage, GetFromTLS, IsAuth8021xActive) and UtilsService hold logic that
 * several rules reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Rating rule sets.
    /// Rating rules define stadarized approach to define security rating of the device/system.
    /// </summary>
    class RatingMethods
    {
        /// <summary>
        /// Translates under the ServiceList context. UnsafeMessage and AuthMethods pass the result
        /// to string.Format, so a translated template has to keep its {0} placeholder.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("ServiceList", text);
        }

        /// <summary>
        /// Returns description of the environment
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string NetworkTypeName(SeciuritySettings.NetworkType type)
        {
            // Only the three known network types get a name. Any other value falls through to an
            // empty string, which leaves a blank inside the UnsafeMessage sentence.
            switch (type)
            {
                case SeciuritySettings.NetworkType.dedicated:
                    return tr("dedicated network");
                case SeciuritySettings.NetworkType.shared:
                    return tr("shared network");
                case SeciuritySettings.NetworkType.Internet:
                    return tr("Internet");
            }
            return "";
        }
        /// <summary>
        /// Description of error condiionion
        ///   {0} Environment description
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static string UnsafeMessage(SeciuritySettings.NetworkType type)
        {
            return string.Format(tr("Unsafe in {0} environment."), NetworkTypeName(type));
        }

        /// <summary>
        /// This method is used for ratings that are used commonly in private network.
        /// Applications in public network has it set individually.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static DeviceRating SafeInPrivateNetwork(Entry entry)
        {
            // Same rule as the NotCriticalInInternet variant, but with the default worst grade of
            // F.
            return SafeInPrivateNetworkInt(entry);
        }
        /// <summary>
        /// lowestRating is returned for the Internet network and for an unrecognised network type;
        /// the public wrappers pass F or C.
        /// </summary>
        static DeviceRating SafeInPrivateNetworkInt(Entry entry, DeviceRating lowestRating = DeviceRating.F)
        {
            // Clearing first keeps repeated reads of Rating from piling up warnings that no longer
            // apply.
            entry.ClearWarning();
            var se = entry as ServiceEntry;
            if (se == null)
            { // unknown 
                return DeviceRating.Unknown;
            }
            // Only Off counts as safe. On, Multiple and Unknown all fall through and are rated as
            // an active service.
            if (se.Info.Status == ServiceStatusEnum.Off)
            {// A+
                return DeviceRating.APlus;
            }
            // Example: for an active service on the Internet, SafeInPrivateNetwork gives F and the
            // NotCriticalInInternet variant gives C, both with a warning.
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.Internet)
            {// red
                se.AddWarning(UnsafeMessage(SeciuritySettings.NetworkType.Internet));
                return lowestRating;
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.shared)
            {// yellow
                se.AddWarning(UnsafeMessage(SeciuritySettings.NetworkType.Internet));
                return DeviceRating.C;
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
            {// A
                // A dedicated network gives A without a warning. It never gives A+, because the
                // service is running.
                return DeviceRating.A;
            }
            return lowestRating;
        }

        /// <summary>
        /// This method is used for ratings that are used commonly in private network.
        /// Applications in public network has it set individually.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static DeviceRating SafeInPrivateNetworkNotCriticalInInternet(Entry entry)
        {
            // Same path as SafeInPrivateNetwork, except that the Internet case yields C instead of
            // F.
            return SafeInPrivateNetworkInt(entry, DeviceRating.C);
        }
        public static DeviceRating UpDate(Entry entry)
        {
            // Depends only on the global Updates flag. It gives A+ or A and never adds a warning.
            entry.ClearWarning();
            if (SeciuritySettings.Updates)
            {
                return DeviceRating.APlus;
            }
            return DeviceRating.A;
        }
        public static DeviceRating PhysACC(Entry entry)
        {
            // The physical-access flag alone decides the result. Set gives C with a warning; clear
            // gives A+.
            entry.ClearWarning();
            if (SeciuritySettings.PhysicallAccess)
            {
                entry.AddWarning(tr("Physical access enables tampered firmware upload."));
                return DeviceRating.C;
            }
            return DeviceRating.APlus;
        }

        /// <summary>
        /// Compares the current network against se.SafeIn, the widest network in which the service
        /// is still acceptable when active. Example: SafeIn = shared gives A on a shared or
        /// dedicated network, but F with a warning on the Internet.
        /// </summary>
        public static DeviceRating EnvironmentDependent(Entry entry)
        {
            entry.ClearWarning();
            var se = entry as ServiceEntry;
            if (se == null)
            {// unknown 
                // Unlike the other service rules, a non-service entry is rated F here, not
                // Unknown.
                return DeviceRating.F;
            }
            if (se.Info.Status == ServiceStatusEnum.Off)
            {// A+ if not active
                return DeviceRating.APlus;
            }
            // Unknown status is rated C with the status text as its warning. Multiple is not
            // caught here and is rated like an active service.
            if (se.Info.Status == ServiceStatusEnum.Unknown)
            {// orange
                se.AddWarning(Text.FromStatus(ServiceStatusEnum.Unknown));
                return DeviceRating.C;
            }

            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.Internet)
            {
                // On the Internet only an exact SafeIn of Internet passes. The later branches use
                // >=, which relies on the declaration order of NetworkType.
                if (se.SafeIn == SeciuritySettings.NetworkType.Internet)
                {
                    return DeviceRating.A;
                }
                se.AddWarning(UnsafeMessage(SeciuritySettings.NetworkType.Internet));
                return DeviceRating.F;
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.shared)
            {// red
                if (se.SafeIn >= SeciuritySettings.NetworkType.shared)
                {
                    return DeviceRating.A;
                }
                se.AddWarning(UnsafeMessage(SeciuritySettings.NetworkType.shared));
                return DeviceRating.F;
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
            {// yellow
                if (se.SafeIn >= SeciuritySettings.NetworkType.dedicated)
                {
                    return DeviceRating.A;
                }
                se.AddWarning(UnsafeMessage(SeciuritySettings.NetworkType.dedicated));
                return DeviceRating.F;
            }

            return DeviceRating.F;
        }
        public static DeviceRating ResetPassword(Entry entry)
        {
            entry.ClearWarning();
            var se = entry as ServiceEntry;
            if (se == null)
            {// unknown 
                return DeviceRating.Unknown;
            }
            // Any status other than Off (On, Multiple or Unknown) is treated as an active reset
            // service.
            if (se.Info.Status != ServiceStatusEnum.Off)
            {// orange
                // A dedicated network tolerates the active service as A without a warning. The
                // shared network and the Internet both get B with a warning.
                if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
                {// yellow
                    return DeviceRating.A;
                }
                entry.AddWarning(tr("Password reset service active"));
                return DeviceRating.B;
            }
            return DeviceRating.APlus;
        }
        public static DeviceRating CertificatesWithCountCount(Entry entry)
        {
            // The count variant also requires one validation result per device; the plain variant
            // skips that check.
            return CertificatesInternal(entry, true);
        }
        public static DeviceRating Certificates(Entry entry)
        {
            return CertificatesInternal(entry, false);
        }

        static DeviceRating CertificatesInternal(Entry entry, bool count)
        {
            // Order of checks: dedicated network, then entry type, then result count, then trust
            // level, then key sizes, then the shared-network adjustment. Each later check can only
            // raise the rating in enum order.
            entry.ClearWarning();
            // A dedicated network gives A+ before any certificate data is read.
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
            {// A+
                return DeviceRating.APlus;
            }

            // Only entries built over CertificateInfo carry validation results. Any other entry
            // gives F.
            var inf = entry as GenericEntry<CertificateInfo>;
            if (inf == null)
            {// red
                return DeviceRating.F;
            }
            DeviceRating rating = DeviceRating.APlus;
            lock (inf.Info.Results)
            {
                // check count of certificates against count of devices
                if (count && (inf.Info.Results.Count != inf.Devices.Count()))
                {
                    //test if there are as many server certificates as are the devices
                    rating = DeviceRating.F;
                    // Example: 3 devices but only 2 stored results (results are keyed by
                    // thumbprint) gives F with this warning, and the trust and key checks are
                    // skipped.
                    entry.AddWarning(tr("Server certificate missing."));
                    return DeviceRating.F;
                }
                else
                {
                    // With no results at all the plain variant gives A+. The count variant reaches
                    // this only when there are also no devices.
                    if (inf.Info.Results.Count == 0)
                    {// A+
                        return DeviceRating.APlus;
                    }
                    //check trust level only if there is some check
                    if (inf.Info.Results.Any(c => c.TrustLevel == CMSecurity.TrustLevel.NotTrusted))
                    {
                        // One NotTrusted result is enough to lower the whole entry to F, although
                        // the key checks still run and may add warnings.
                        rating = DeviceRating.F;
                        entry.AddWarning(tr("Server is using untrusted certificate."));
                    }
                }

                int minECC;
                int minRSA;
                int rsaCount;
                int ecCount;
                if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
                {// ignore others
                    return rating;
                }
                // Gets the smallest RSA and EC key sizes over all stored results. A value of -1
                // means no key of that family was found.
                UtilsService.GetShortestKeys(inf.Info, out minRSA, out minECC, out rsaCount, out ecCount);

                if (minECC != -1)
                {
                    DeviceRating rt;
                    // A key size missing from the ECC table is placed by range: below the smallest
                    // key gives F, above the largest gives A+.
                    if (!SSLRating.ECCRating.TryGetValue((uint)minECC, out rt))
                    {
                        if (minECC < SSLRating.ECCRating.Keys.Min())
                        {
                            rt = DeviceRating.F;
                        }
                        else if (minECC > SSLRating.ECCRating.Keys.Max())
                        {
                            rt = DeviceRating.APlus;
                        }
                    }
                    // Keeps whichever rating is larger in enum order. The weak-key warning is
                    // added only when the key's own grade is above A+.
                    if (rt > rating)
                    {
                        rating = rt;
                        if (rt > DeviceRating.APlus)
                        {
                            entry.AddWarning(tr("Using weak ECC key."));
                        }
                    }
                }

                if (minRSA != -1)
                {
                    DeviceRating rt;
                    // Same lookup as for ECC, but against the RSA table. Both families can raise
                    // the rating, and each can add its own warning.
                    if (!SSLRating.RSARating.TryGetValue((uint)minRSA, out rt))
                    {
                        if (minRSA < SSLRating.RSARating.Keys.Min())
                        {
                            rt = DeviceRating.F;
                        }
                        else if (minRSA > SSLRating.RSARating.Keys.Max())
                        {
                            rt = DeviceRating.APlus;
                        }
                    }
                    if (rt > rating)
                    {
                        rating = rt;
                        if (rt > DeviceRating.APlus)
                        {
                            entry.AddWarning(tr("Using weak RSA key."));
                        }
                    }
                }
            }
            // On a shared network every result above A in enum order becomes C. Example: a B from
            // a weak key becomes C, and an F from an untrusted certificate also becomes C.
            if ((SeciuritySettings.Network == SeciuritySettings.NetworkType.shared) && (rating > DeviceRating.A))
            {
                rating = DeviceRating.C;
            }
            return rating;
        }
        public static DeviceRating Cyphers(Entry entry)
        {
            entry.ClearWarning();
            // Starts from 0x103, so a device can only lower the minimum. With no devices, or no
            // readable values, 0x103 + 0x201 = 0x304 is passed on, which matches no exact case in
            // GetFromTLS.
            ushort min = (ushort)0x103;
            foreach (var device in entry.Devices)
            {
                var cyphersValue = device.GetDeviceValue((RcpPlus.OpCode)0xC560230);
                if (cyphersValue != null)
                {
                    // Takes the first 16-bit value as the device's setting and keeps the smallest
                    // value seen across all devices.
                    ushort val = cyphersValue.GetUInt16(0);
                    if (cyphersValue != null && min > val)
                    {
                        min = val;
                    }
                }
            }
            // Example: a minimum of 0x102 gives 0x303 and A+ outside a dedicated network; 0x100
            // gives 0x301 and B.
            return GetFromTLS((ushort)(min + 0x201)); // TLS version 1.0 <=> 0; 
        }

        static DeviceRating GetFromTLS(ushort min)
        {

            // A dedicated network grades only A+ (for 0x302 or higher) or A. Elsewhere only the
            // exact values 0x300 to 0x303 get C to A+, and every other value gets F.
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
            {
                if (min >= 0x302)
                {
                    return DeviceRating.APlus;
                }
                return DeviceRating.A;
            }
            if (min == 0x303) // 1.2
            {
                return DeviceRating.APlus;
            }
            if (min == 0x302)// 1.1
            {
                return DeviceRating.A;
            }
            if (min == 0x301)// older
            {
                return DeviceRating.B;
            }
            if (min == 0x300)// SSL
            {
                return DeviceRating.C;
            }
            return DeviceRating.F;
        }

        public static DeviceRating ConnectionCyphers(Entry entry)
        {
            // Unlike Cyphers, a dedicated network short-circuits to A before any device is
            // queried. This rule does not clear the entry's warnings.
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
            {
                return DeviceRating.A;
            }
            int ncsiProtocolVersion = -1;
            int ncsiCyphersuite = -1;
            foreach (var device in entry.Devices)
            {
                // Keeps the lowest protocol version reported by any device. The -1 start value is
                // replaced by the first device's value.
                var info = device.RcppDeviceClass.Client.getInfo(0x8001);
                if ((ncsiProtocolVersion == -1) || (ncsiProtocolVersion > info))
                {
                    ncsiProtocolVersion = info;
                }
                // The first device's cipher suite is taken as it is. A later device replaces it
                // only when both suites are in CipherSuitesRating and the new one rates higher in
                // enum order.
                var ncsiCyperInfo = device.RcppDeviceClass.Client.getInfo(0x8002);
                if (ncsiCyphersuite == -1)
                {
                    ncsiCyphersuite = (int)ncsiCyperInfo;
                }
                else
                {
                    DeviceRating negotiatedCyper = DeviceRating.Unknown;
                    DeviceRating missingCyper = DeviceRating.Unknown;
                    if (SSLRating.CipherSuitesRating.TryGetValue((SSLRating.CipherSuites)ncsiCyperInfo, out missingCyper)
                        && SSLRating.CipherSuitesRating.TryGetValue((SSLRating.CipherSuites)ncsiCyphersuite, out negotiatedCyper)
                        && missingCyper > negotiatedCyper)
                    {
                        ncsiCyphersuite = (int)ncsiCyperInfo;
                    }
                }
            }
            // Both grades start at F, so an empty device list, or an unknown cipher suite, leaves
            // that side at F.
            var serverSupports = DeviceRating.F;
            var clientSupports = DeviceRating.F;

            if (ncsiProtocolVersion != -1)
            {
                serverSupports = GetFromTLS((ushort)ncsiProtocolVersion);
            }
            if (ncsiCyphersuite != -1)
            {
                // TryGetValue writes the default value into clientSupports when the suite is not
                // in the table, replacing the F set above.
                SSLRating.CipherSuitesRating.TryGetValue((SSLRating.CipherSuites)ncsiCyphersuite, out clientSupports);
            }
            // On a shared network each side above A in enum order becomes C, just as in
            // CertificatesInternal.
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.shared)
            {
                if (serverSupports > DeviceRating.A)
                {
                    serverSupports = DeviceRating.C;
                }
                if (clientSupports > DeviceRating.A)
                {
                    clientSupports = DeviceRating.C;
                }
            }
            // The result is the larger of the protocol and cipher grades in enum order.
            if (clientSupports > serverSupports)
            {
                return clientSupports;
            }
            return serverSupports;
        }

        /// <summary>
        /// Ratings of iSCSI Target service
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static DeviceRating IscsiTarget(Entry entry)
        {
            // Order of checks: an inactive service gives A+, then a dedicated network gives A,
            // then a shared network with active 802.1x gives A. Only the remaining cases add
            // warnings.
            entry.ClearWarning();
            var se = entry as ServiceEntry;
            if (se == null)
            {// unknown 
                return DeviceRating.Unknown;
            }
            if (se.Info.Status == ServiceStatusEnum.Off)
            {// A+
                return DeviceRating.APlus;
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated)
            {// A
                return DeviceRating.A;
            }
            if ((SeciuritySettings.Network == SeciuritySettings.NetworkType.shared) && IsAuth8021xActive(entry))
            {
                return DeviceRating.A;
            }
            // IsAuth8021xActive runs again here. It can read device values each time, and the
            // advisory appears only when 802.1x is off.
            if (!IsAuth8021xActive(entry))
            {
                entry.AddWarning(tr("Increase security level by securing iSCSI connections with 802.1x authentication."));
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.shared)
            {// yellow
                entry.AddWarning(UnsafeMessage(SeciuritySettings.NetworkType.shared));
                // Shared without 802.1x gives C with both warnings; the Internet gives F.
                return DeviceRating.C;
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.Internet)
            {// red
                entry.AddWarning(UnsafeMessage(SeciuritySettings.NetworkType.Internet));
                return DeviceRating.F;
            }
            return DeviceRating.F;
        }
        /// <summary>
        /// BruteforceProtection
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static DeviceRating BruteforceProtection(Entry entry)
        {
            entry.ClearWarning();
            // Bit 0x1 of the combined auth modes is read as password authentication being on for
            // at least one device.
            uint authModes = UtilsService.GetAuthModes(entry.Devices);
            // runtimePWEnabled needs the lowest firmware version among the devices to be at least
            // 1584, so one older device disables it.
            bool runtimePWEnabled = RcppTools.RcppUtil.GetMinimalFirmwareVersion(entry.Devices) >= 1584;
            bool pwAuthEnabled = (authModes & 0x1) > 0;
            // Any one of these three conditions gives A+. Otherwise a shared network gives B and
            // the Internet gives C, with no warning added.
            if ((SeciuritySettings.Network == SeciuritySettings.NetworkType.dedicated) ||
                !pwAuthEnabled ||
                runtimePWEnabled)
            {// A+
                return DeviceRating.APlus;
            }
            if (SeciuritySettings.Network == SeciuritySettings.NetworkType.shared)
            {// B
                return DeviceRating.B;
            }
            return DeviceRating.C;
        }
        /// <summary>
        /// AuthMethods
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static DeviceRating AuthMethods(Entry entry)
        {
            entry.ClearWarning();
            uint authModes = UtilsService.GetAuthModes(entry.Devices);
            // If no device reports the password mode bit, the rule gives A+ without checking any
            // users.
            if ((authModes & 0x1) == 0)
            {// A+
                return DeviceRating.APlus;
            }
            // With password authentication on, the rating starts at B, and the loop can only raise
            // it. AddWarning skips text that is already listed, so the same message from several
            // devices appears once.
            DeviceRating rating = DeviceRating.B;
            entry.AddWarning(tr("Disabling password authentication increase security."));
            foreach (var device in entry.Devices)
            {
                // Only devices with SWVersionInt of 1600 or more are asked for this boolean. A
                // false value raises the rating to at least C.
                if (device.SWVersionInt >= 1600)
                {
                    var pwenf = device.GetDeviceValue((RcpPlus.OpCode)0xc670030);
                    if (pwenf != null)
                    {
                        if (pwenf.GetBool(0) == false)
                        {
                            entry.AddWarning(tr("Password enforcement disabled - password can be removed at any time."));
                            if (rating < DeviceRating.C)
                            {
                                rating = DeviceRating.C;
                            }
                        }
                    }
                }

                // On devices at 1584 or newer the user list is decoded, and only password-type
                // users with an empty password are checked.
                if (device.SWVersionInt >= 1584)
                {
                    var userList = device.GetDeviceValue((RcpPlus.OpCode)0xbdc0c30);
                    if (userList != null)
                    {
                        byte[] data = userList.GetByteArray(0);
                        if (data != null)
                        {
                            var users = new RcppTools.ConfAdvUserSettingsList(data);
                            foreach (var user in users.ConfAdvUserSettingsL.Where(u => u.UserType == RcppTools.ConfAdvUserSettings.UserTypeEn.Password))
                            {
                                if (user.UserPassword.Length == 0)
                                {
                                    if (user.UserGroup == RcppTools.ConfAdvUserSettings.UserGroupsEn.Service)
                                    {
                                        entry.AddWarning(string.Format(tr("Password not set for the service user '{0}'"), user.UserName));
                                    }
                                    else
                                    {
                                        entry.AddWarning(string.Format(tr("Password not set for the user '{0}'"), user.UserName));
                                    }
                                    if (SeciuritySettings.Network == SeciuritySettings.NetworkType.Internet)
                                    {
                                        entry.AddWarning(string.Format(tr("Empty password in Internet environment! '{0}'"), user.UserName));
                                        // Sets F directly, and the later checks cannot raise it
                                        // back because they only move grades better than C or D.
                                        rating = DeviceRating.F;
                                    }
                                    // Example: starting from B, an empty password for a normal
                                    // user gives C. An empty password for a service user then
                                    // moves C to D. A service user alone leaves B unchanged,
                                    // because B is not above B.
                                    if (user.UserGroup != RcppTools.ConfAdvUserSettings.UserGroupsEn.Service)
                                    {
                                        if (rating < DeviceRating.C)
                                        {
                                            rating = DeviceRating.C;
                                        }
                                    }
                                    else if (rating > DeviceRating.B && rating < DeviceRating.D)
                                    {
                                        rating = DeviceRating.D;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return rating;
        }

        /// <summary>
        /// detects if dot1x authentication is present in the entry
        /// </summary>
        static bool IsAuth8021xActive(Entry entry)
        {
            // The Auth802.1x service entry in the service list, when present, decides the result
            // through its On status. Otherwise the devices are read directly.
            if (entry?.ServiceList != null)
            {
                ServiceEntry se;
                if (entry.ServiceList.TryGetService("Auth802.1x", out se))
                {
                    return se.Info.Status == ServiceStatusEnum.On;
                }
            }
            // Reached when there is no service list or the service is not listed. A null entry
            // passes null devices on and gets false.
            return IsAuth8021xActive(entry?.Devices);
        }
        /// <summary>
        /// this should be simple, but Isi codes are so complicated we avoid using it if possible.
        /// </summary>
        /// <returns></returns>
        static bool IsAuth8021xActive(IEnumerable<Resources.Devices.IDevice> devices)
        {
            if (devices == null)
            {
                return false;
            }
            // Every device must report a nonzero first byte. A missing value counts as 0 and gives
            // false. An empty but non-null list gives true.
            foreach (var device in devices)
            {
                var certOperationVal = device.GetDeviceValue((RcpPlus.OpCode)0x9EB0130);
                ushort enabled = 0;
                if (certOperationVal != null)
                {
                    enabled = certOperationVal.GetByte(0);
                }
                if (enabled == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
