using System.Net;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using DeviceStandIn;
using Garnerex.DormeTra.ConfigManager.Shared.Tools;
using Xunit;

namespace ConfigManager.Tests
{
    /// <summary>
    /// Connect, read and write over RCP+ to the device stand-in on 127.0.0.1, with the requests RcppDevice sends.
    /// </summary>
    public class RcpPlusTests
    {
        private static Task<(RcpHeader hdr, string text)> Read(RcpClient client, OpCode opCode, ushort num)
        {
            var tcs = new TaskCompletionSource<(RcpHeader, string)>();
            client.sendRequest(5000, opCode, 0, num, (o, hdr, payload) => tcs.SetResult((hdr, payload.available() > 0 ? payload.readWString() : null)), null);
            return tcs.Task;
        }

        [Fact]
        public async Task AWrittenUnitNameIsReadBackFromTheDevice()
        {
            using (var device = Device.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var client = new RcpClient($"rcpp://127.0.0.1:{device.RcpPort}", new NetworkCredential("service", "pw"));
                var (hdr, name) = await Read(client, OpCode.DId, 0);
                Assert.Equal(0, hdr.status);
                Assert.Equal((int)Action.GET, hdr.action);
                Assert.Equal("FakeCam", name);
                Assert.Equal(2, client.getPrivilegeLevel());

                var written = new TaskCompletionSource<RcpHeader>();
                client.sendRequest(5000, OpCode.DId | OpCode.Set, 0, 0, new RcpWString("Entrance"), (o, h, p) => written.SetResult(h), null);
                Assert.Equal(0, (await written.Task).status);
                Assert.Equal("Entrance", (await Read(client, OpCode.DId, 0)).text);
                client.disconnect();
            }
        }

        [Fact]
        public async Task RefusedLoginUnknownCommandAndNoDeviceComeBackAsTheirErrorTexts()
        {
            using (var device = Device.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var wrong = new RcpClient($"rcpp://service:nope@127.0.0.1:{device.RcpPort}", (NetworkCredential)null);
                var refused = (await Read(wrong, OpCode.DId, 0)).hdr;
                Assert.Equal("RcpPlus:\"Invalid authorization level\"", RcppError.GetErrorString(refused.status));
                Assert.Equal(0, wrong.getPrivilegeLevel());

                var client = new RcpClient($"rcpp://127.0.0.1:{device.RcpPort}", new NetworkCredential("service", "pw"));
                var unknown = (await Read(client, OpCode.CLIENT_IDENT, 3)).hdr;
                Assert.Equal((int)Action.FAIL, unknown.action);
                Assert.Equal("RcpPlus:\"Invalid cmd\"", RcppError.GetErrorString(unknown.status));
            }
            var gone = new RcpClient("rcpp://127.0.0.1:1", new NetworkCredential("service", "pw"));
            Assert.Equal("RcppSDK:\"Connection error\"", RcppError.GetErrorString((await Read(gone, OpCode.Ping, 0)).hdr.status));
        }
    }
}
