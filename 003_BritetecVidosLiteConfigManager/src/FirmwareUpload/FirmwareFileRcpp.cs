/*
 * Reads a firmware file as a run of 1024-byte headers into the Headers list, with each header
 * framed by a magic number in its first and last four bytes. The constructor walks the file from
 * offset 0. ReadHeader decodes the header at each offset, GetPlatform maps its target to a
 * FirmwarePlatform, and ParseVersion formats the version bytes. A stacked-file or Linux-common
 * header is followed directly by the headers it contains, so the walk steps over only that header.
 * For any other target it also skips the content. IsStacked then reports whether such a container
 * header was found.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class FirmwareFileRcpp
    {
        /// <summary>
        /// True as soon as one parsed header has the stacked-file or Linux-common target, and false
        /// when Headers is empty, for example after a file shorter than 1024 bytes.
        /// </summary>
        public bool IsStacked
        {
            get { return Headers.Any(i => i.Target == UploadTarget.UPLOAD_TARGET_STACKED_FILE || i.Target == UploadTarget.UPLOAD_TARGET_LINUX_COMMON); }
        }

        /// <summary>
        /// Holds headers in file order and is only ever appended to by ParseFile; parsing stops at
        /// the first unreadable or invalid header, so later headers in a damaged file are absent.
        /// </summary>
        public List<Header> Headers { get; } = new List<Header>();

        /// <summary>
        /// All parsing happens here; the bool from ParseFile is discarded, so a too-short file
        /// gives an object with no headers, while exceptions from opening or reading escape to the
        /// caller.
        /// </summary>
        public FirmwareFileRcpp(string path)
        {
            ParseFile(new FileInfo(path));
        }

        private bool ParseFile(FileInfo fileInfo)
        {
            try
            {
                using (var fs = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // The false result is only logged, and callers see this case as an empty
                    // Headers list.
                    if (fs.Length < 1024)
                    {
                        CmLog.Log(LoggingType.FirmwareUpload, $"FirmwareFileRcpp.ParseFile: File length mismatch. {fileInfo.FullName}");
                        return false; // at least one header length is required
                    }

                    long offset = 0;

                    do
                    {
                        var header = ReadHeader(fs, offset);
                        // The first null or invalid header ends the walk, and headers already
                        // added before it are kept.
                        if (header == null || !header.IsValid)
                            break;

                        Headers.Add(header);

                        offset += 1024;

                        // A container header is followed directly by its inner headers, so only
                        // its 1024 bytes are stepped over; other headers also skip their content.
                        // Example: a header at 0 with LengthWithContent 5000 puts the next read at
                        // 1024 + 5000 = 6024, while a stacked header at 0 puts it at 1024.
                        if (!new[] {UploadTarget.UPLOAD_TARGET_STACKED_FILE, UploadTarget.UPLOAD_TARGET_LINUX_COMMON}.Contains(header.Target))
                            offset += header.LengthWithContent;
                        
                    } while (offset < fs.Length);
                }
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.FirmwareUpload, $"FirmwareFileRcpp.ParseFile: {fileInfo.FullName}, {ex.Message}");
                // The error is logged with the file name and rethrown with its stack intact, so it
                // leaves the constructor.
                throw;
            }

            return true;
        }

        /// <summary>
        /// Each array groups the upload targets that GetPlatform maps to one platform; a target
        /// that is in none of them and is not tested by name there maps to Unknown.
        /// </summary>
        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_VIP_X = new[]
        {
            UploadTarget.UPLOAD_TARGET_VIP_X, UploadTarget.UPLOAD_TARGET_VIP_X_V2, UploadTarget.UPLOAD_TARGET_VIP_X_VARIANT, UploadTarget.UPLOAD_TARGET_VIP_X_NEGLIST,
            UploadTarget.UPLOAD_TARGET_VIP_X_WITH_BW_LIST
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_A2 = new[]
        {
            UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_IPBACKEND, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBA_WITH_NEGLIST
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_A5 = new[]
        {
            UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5_WITH_APP1_EXT, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_A5_AES
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_S2 = new[]
        {
            UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2_WITH_BW_LIST, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2_AES
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_S2L = new[]
        {
            UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2Lx, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S2L_, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S2LM,
            UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S2Lx_AES
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_S3L = new[]
        {
            UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S3Lx, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S3L_, UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_BOOTLOADER_S3LM,
            UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA_S3Lx_AES
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_TI_LINUX = new[]
        {
            UploadTarget.UPLOAD_TARGET_TI_LINUX_PLATFORM, UploadTarget.UPLOAD_TARGET_TI_LINUX_PLATFORM_V2, UploadTarget.UPLOAD_TARGET_TI_LINUX_PLATFORM_V2_WITH_BW_LIST,
            UploadTarget.UPLOAD_TARGET_TI_LINUX_PLATFORM_V2_AES
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_INTEL_LINUX = new[]
        {
            UploadTarget.UPLOAD_TARGET_INTEL_LINUX_PLATFORM, UploadTarget.UPLOAD_TARGET_INTEL_LINUX_PLATFORM_WITH_BW_LIST, UploadTarget.UPLOAD_TARGET_INTEL_LINUX_PLATFORM_AES
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_ANDROID = new[]
        {
            UploadTarget.UPLOAD_TARGET_ANDROID_GOOGLE_NEXUS_PLATFORM, UploadTarget.UPLOAD_TARGET_ANDROID_GOOGLE_PIXEL_XL_PLATFORM, UploadTarget.UPLOAD_TARGET_ANDROID_CPP11Q,
            UploadTarget.UPLOAD_TARGET_ANDROID_CPP13_AVP_OPEN_BOOT, UploadTarget.UPLOAD_TARGET_ANDROID_CPP13_DOME, UploadTarget.UPLOAD_TARGET_ANDROID_CPP13_PIKE,
            UploadTarget.UPLOAD_TARGET_ANDROID_CPP13_AVP_SECURE_BOOT
        };

        private static readonly UploadTarget[] ALL_UPLOAD_TARGETS_CV22 = new[]
        {
            UploadTarget.UPLOAD_TARGET_LINUX_CV22, UploadTarget.UPLOAD_TARGET_LINUX_CV22_SMARC, UploadTarget.UPLOAD_TARGET_LINUX_CV22_COMMON
        };

        /// <summary>
        /// Returns the platform of the first matching group, checked in the order written, and
        /// FirmwarePlatform.Unknown when nothing matches.
        /// </summary>
        private static FirmwarePlatform GetPlatform(UploadTarget target, byte[] blackWhiteList)
        {
            if (ALL_UPLOAD_TARGETS_A2.Contains(target))
                return FirmwarePlatform.CPP3;
            if (ALL_UPLOAD_TARGETS_A5.Contains(target))
                return FirmwarePlatform.CPP4;
            if (ALL_UPLOAD_TARGETS_TI_LINUX.Contains(target))
                return FirmwarePlatform.CPP5; 
            if(ALL_UPLOAD_TARGETS_S2.Contains(target))
                return FirmwarePlatform.CPP6;
            if (ALL_UPLOAD_TARGETS_S2L.Contains(target))
                return FirmwarePlatform.CPP7;
            if (ALL_UPLOAD_TARGETS_S3L.Contains(target))
                return FirmwarePlatform.CPP7_3;
            // Only the dome and pike Android targets get a platform; every other Android target
            // skips the else branch and ends at Unknown.
            if (ALL_UPLOAD_TARGETS_ANDROID.Contains(target))
            {
                if (target == UploadTarget.UPLOAD_TARGET_ANDROID_CPP13_DOME)
                    return FirmwarePlatform.CPP13_moving;
                else if (target == UploadTarget.UPLOAD_TARGET_ANDROID_CPP13_PIKE)
                    return FirmwarePlatform.CPP13_fixed;
            }
            else
            {
                if (target == UploadTarget.UPLOAD_TARGET_LINUX_CV2)
                {
                    return FirmwarePlatform.CPP14_1;
                }
                else if (ALL_UPLOAD_TARGETS_CV22.Contains(target))
                {
                    return FirmwarePlatform.CPP14_2;
                }
                else if (target == UploadTarget.UPLOAD_TARGET_LINUX_CV25)
                {
                    return FirmwarePlatform.CPP14_3;
                }
                else if (target == UploadTarget.UPLOAD_TARGET_LINUX_S6Lm)
                {
                    return FirmwarePlatform.CPP14_M;
                }
                else if (target == UploadTarget.UPLOAD_TARGET_LINUX_CV5)
                {
                    return FirmwarePlatform.CPP15;
                }
                else if (target == UploadTarget.UPLOAD_TARGET_LINUX_CV72)
                {
                    return FirmwarePlatform.CPP16;
                }
                else if (ALL_UPLOAD_TARGETS_VIP_X.Contains(target))
                {
                    return FirmwarePlatform.CPP_ENC;
                }
            }
            return FirmwarePlatform.Unknown;
        }

        /// <summary>
        /// Decodes the 1024-byte header at headerPosition. It returns null when that position is at
        /// or past the end, when the read is short or throws, or when the magic number is missing
        /// at either end.
        /// </summary>
        private static Header ReadHeader(FileStream fs, long headerPosition)
        {
            if (headerPosition >= fs.Length)
                return null;

            // Byte offsets inside the header: the four version bytes start at 12, BWList at 332
            // and AoTargetNegList at 32.
            var versionFieldOffset = 12;
            var bwListOffset = 332;
            var aoTargetNegListOffset = 32;

            byte[] header = new byte[1024];

            try
            {
                fs.Position = headerPosition;
                // Fewer than 1024 bytes counts as a truncated header, so a trailing fragment after
                // the last full header ends parsing instead of producing a header.
                var len = fs.Read(header, 0, 1024);
                if (len < 1024)
                    return null;
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.FirmwareUpload, $"FirmwareFileRcpp.ReadHeader: {ex.Message}");
                return null;
            }

            // The magic value must appear at byte 0 and at byte 1020, the last four bytes, so data
            // read from a wrong offset is rejected unless both positions happen to hold it.
            var magic1 = ConvertArray.ToUInt32(header, 0);
            var magic2 = ConvertArray.ToUInt32(header, 1020);
            if (magic1 != Header.Magic || magic2 != Header.Magic)
            {
                CmLog.Log(LoggingType.FirmwareUpload, $"FirmwareFileRcpp.ReadHeader: Invalid magic numbers");
                return null;
            }

            // The header keeps its file offset. Its 32-bit fields come from fixed offsets 4 to 28
            // and 64 to 72, and LengthHi and LengthLo sit just after the AoTargetNegList bytes 32
            // to 63.
            var ret = new Header((int) headerPosition)
            {
                Magic1 = magic1,
                Target = (UploadTarget) ConvertArray.ToUInt32(header, 4),
                Variant = ConvertArray.ToUInt32(header, 8),
                VersionString = ParseVersion(header.Skip(versionFieldOffset).Take(4).ToArray()),
                Length = ConvertArray.ToUInt32(header, 16),
                BaseAddr = ConvertArray.ToUInt32(header, 20),
                Checksum = ConvertArray.ToUInt32(header, 24),
                BspRomArea = ConvertArray.ToUInt32(header, 28),
                LengthHi = ConvertArray.ToUInt32(header, 64),
                LengthLo = ConvertArray.ToUInt32(header, 68),
                SigKeyId = ConvertArray.ToUInt32(header, 72),
                Magic2 = magic2
            };
            // The byte blocks are copied by fixed offsets: AoSignature from 76 to 331, BWList from
            // 332 to 459 and BWListExtension from 460 to 587. Array.Copy throws if a destination
            // array is shorter than the count.
            Array.Copy(header, 76, ret.AoSignature, 0, 256);
            Array.Copy(header, bwListOffset, ret.BWList, 0, 128);
            Array.Copy(header, 460, ret.BWListExtension, 0, 128);
            ret.Platform = GetPlatform(ret.Target, ret.BWList);
            Array.Copy(header, aoTargetNegListOffset, ret.AoTargetNegList, 0, 32);
            return ret;
        }

        /// <summary>
        /// Turns the 4 version bytes into lowercase hex, then reorders it. Bytes 01 02 03 04 give
        /// "01020304", then major "03", minor "04", patch "0" + "2" + "01" = "0201", so
        /// "03.04.0201". The first leading zero is then dropped, giving "3.04.0201".
        /// </summary>
        private static string ParseVersion(byte[] versionBytes)
        {
            // BitConverter.ToString writes each byte as two hex digits joined by dashes, so four
            // bytes give eight characters once the dashes are removed.
            var versionString = BitConverter.ToString(versionBytes).Replace("-", "").ToLowerInvariant();

            // Length should be 8 but it may not always be the case.
            // Let's be fail safe for now
            if (versionString.Length < 8)
                return "0.0.0000";

            var major = versionString.Substring(4, 2);
            var minor = versionString.Substring(6, 2);
            // The patch uses only the low hex digit of the second byte, then the whole first byte.
            // Bytes 12 34 56 78 give "12345678", then patch "0" + "4" + "12" = "0412", so the
            // result is "56.78.0412".
            var patch = "0" + versionString.Substring(3, 1) + versionString.Substring(0, 2);

            var versionRet = $"{major}.{minor}.{patch}";

            // Only one character is dropped, so a major of "00" keeps a zero: bytes 01 02 00 04
            // give "00.04.0201", then "0.04.0201".
            if (versionRet.StartsWith("0"))
                versionRet = versionRet.Substring(1);

            return versionRet;
        }
    }
}
