using System.IO;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace ConfigManager.Tests
{
    public class CoreTests
    {
        [Fact]
        public void FirmwareVersionsCompareByValueAndReadAsMajorMinorBuild()
        {
            Assert.True(VersionTools.Compare(VersionTools.VersionType.VideoJetFirmware, "08000592", "07500400") > 0);
            Assert.True(VersionTools.IsFirmwareVersion("0800059A", ">=", "08000592"));
            Assert.False(VersionTools.IsFirmwareVersion(0x03010940u, "<", 0x00000660u));
            Assert.Equal("8.00.0592", VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, "08000592"));
            Assert.Equal("08.00", VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, "08000592", false, false));
            Assert.Equal(234, VersionTools.ConvertToInt("2.34"));
        }

        [Fact]
        public void HexAndNumbersAreReadFromControlIds()
        {
            Assert.Equal(0x0D450C30u, Ut.ParseAsciiHex("rcpp:0D450C30n12p3", 5, 8));
            int end;
            Assert.Equal(12, Ut.ParseInt("rcpp:0D450C30n12p3", 14, out end));
            Assert.Equal('p', "rcpp:0D450C30n12p3"[end]);
            Assert.Equal(new byte[] { 0x0A, 0x1B }, Ut.ParseAsciiHexToByteArr("0a 1B"));
            Assert.Null(Ut.ParseAsciiHexToByteArr("0A1"));
            Assert.Null(Ut.ParseAsciiHexToByteArr("0G"));
            Assert.Throws<System.FormatException>(() => Ut.ParseAsciiHex("xyz"));
        }

        [Fact]
        public void FileNamesAreCleanedAndSplit()
        {
            Assert.Equal("cam_1_80.pem", PathFileTools.ReplaceIllegalChars("cam/1:80.pem", '_'));
            // Encoding keeps different ids apart: "a:b" and "a_b" stay different names.
            Assert.Equal("a%3Ab%25", PathFileTools.EncodeIllegalChars("a:b%"));
            Assert.Equal("b", PathFileTools.GetFileName("C:\\x\\b.txt", false));
            Assert.Equal("dir/sub", PathFileTools.GetPath("dir/sub/file.txt", false, false));
            Assert.Equal("", PathFileTools.GetPath("file.txt", false, false));
        }

        [Fact]
        public void FoldersAreClearedButKept()
        {
            string dir = Path.Combine(Path.GetTempPath(), "CoreTests_" + System.Guid.NewGuid().ToString("N"));
            Assert.True(PathFileTools.CreateDirectory(Path.Combine(dir, "sub"), false));
            File.WriteAllText(Path.Combine(dir, "a.log"), "x");
            PathFileTools.ClearDirectory(dir);
            Assert.True(Directory.Exists(dir));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Assert.True(PathFileTools.DeleteDirectory(dir, false));
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void IpAddressesConvertAndMatchSubnets()
        {
            Assert.Equal(0xC0A8000Au, NetUtil.GetIpAddressInt("192.168.0.10"));
            Assert.Equal("192.168.0.10", NetUtil.GetIpAddressString(0xC0A8000Au));
            Assert.Equal(0u, NetUtil.GetIpAddressInt("192.168.0"));
            string ip = "010.001.000.009";
            NetUtil.CleanIpAddress(ref ip);
            Assert.Equal("10.1.0.9", ip);
            Assert.Equal(20, NetUtil.GetPrefixLength(NetUtil.GetSubnetMaskString(20)));
            Assert.True(NetUtil.IsIpInNetwork("10.1.15.3", NetUtil.GetNetworkAddress("10.1.0.9", "255.255.240.0"), "255.255.240.0"));
            Assert.False(NetUtil.IsIpInNetwork("10.1.16.3", "10.1.0.0", "255.255.240.0"));
            Assert.Equal("00-1A-2B-3C-4D-5E", NetUtil.GetMacAddressString(NetUtil.GetByteArrMacAddress("00:1a:2b:3c:4d:5e"), 0));
        }

        [Fact]
        public void IpAddressRulesRefuseMulticastLinkLocalAndPortsWhenAsked()
        {
            Assert.True(NetUtil.IsValidIpAddress("224.0.0.1", false, false));
            Assert.False(NetUtil.IsValidIpAddress("224.0.0.1", true, false));
            Assert.False(NetUtil.IsValidIpAddress("169.254.1.1", false, true));
            Assert.False(NetUtil.IsValidIpAddress("192.168.0.1:80", false, false));
            Assert.True(NetUtil.IsValidIpAddress("[fe80::1]:80", false, false, true));
            Assert.True(NetUtil.IsValidIpAddress("cam.example.org", false, false, false, true));
            Assert.Equal("[fe80::1]", NetUtil.GetFormattedIPv4IPv6Address("fe80::1"));
            Assert.True(NetUtil.IsValidURL("https://user@192.168.0.10:443/"));
        }

        [Fact]
        public void IPv6UrlsKeepTheirLastGroupAndTheirPort()
        {
            var bracketed = new Britetec.VidosLite.ConfigManager.RcppTools.Url("rcpp://[fe80::1]:1757");
            Assert.Equal("[fe80::1]", bracketed.Host);
            Assert.Equal(1757, bracketed.Port);
            Assert.Equal("[fe80::1:2]", new Britetec.VidosLite.ConfigManager.RcppTools.Url("fe80::1:2").Host);
        }

        [Fact]
        public void PasswordIsPutIntoAMaskedSecureUrl()
        {
            var url = SecureStringTools.SecureString("rcpp://admin:***@10.0.0.1", false);
            SecureStringTools.SetAt(SecureStringTools.SecureString("pw1", true), url, 13);
            Assert.Equal("rcpp://admin:pw1@10.0.0.1", SecureStringTools.GetString(url));
            Assert.True(SecureStringTools.IsEqual(url, "rcpp://admin:pw1@10.0.0.1"));
            Assert.Equal("***", SecureStringTools.Mask(SecureStringTools.SecureString("pw1")));
        }

        [Fact]
        public async System.Threading.Tasks.Task SignInRedirectReachesTheListeningPipe()
        {
            string name = "CoreTests_" + System.Guid.NewGuid().ToString("N");
            using (var pipe = new NamedPipe(name, System.Threading.CancellationToken.None))
            {
                var listening = pipe.Start();
                NamedPipe.WriteToNamedPipe("/" + name + "/callback?code=42", name);
                Assert.Equal("/" + name + "/callback?code=42", (await listening).Message);
            }
        }

        [Fact]
        public void XmlValuesLoseTheCharactersXmlCannotHold()
        {
            Assert.Equal("ab", XmlStringValueController.RemoveEvilChars("<a&b\">", "<>|&\""));
            Assert.False(XmlStringValueController.KeyPassed('&'));
            Assert.True(XmlStringValueController.KeyPassed('\b'));
            Assert.Equal("<mac>00-07</mac>", XmlStringValueController.GetNodeFromText("<ip>1.2<mac>00-07</mac><name>x", "mac"));
            Assert.Equal("", XmlStringValueController.GetNodeFromText("<ip>1.2<name>x", "name"));
        }
    }
}
