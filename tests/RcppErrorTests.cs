using Garnerex.DormeTra.ConfigManager.Shared.Tools;
using Xunit;

namespace ConfigManager.Tests
{
    public class RcppErrorTests
    {
        [Fact]
        public void CommandSpecificErrorsTakeTheirTextFromTheCommandGroup()
        {
            // 0xF002 means "already exists" only for the certificate commands (group 0x0BE9).
            Assert.Equal("The certificate or key already exists.", RcppError.GetErrorString(0xF002, 0x0BE90C31));
            Assert.NotEqual(RcppError.GetErrorString(0xF002, 0x0BE90C31), RcppError.GetErrorString(0xF002, 0x00241430));
            Assert.Equal("RcpPlus:\"Invalid authorization level\"", RcppError.GetErrorString(0xa0));
        }
    }
}
