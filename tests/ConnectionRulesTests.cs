/*
 * Checks that ConnectionManager.TryValidatingIPAddress accepts a dotted IPv4 address and
 * localhost, and rejects an octet above 255 and an empty string.
 */
using Xunit;

namespace Calrinia.Tests
{
    public class ConnectionRulesTests
    {
        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("localhost", true)]
        [InlineData("300.1.1.1", false)]
        [InlineData("", false)]
        public void TryValidatingIPAddress_accepts_IPv4_and_resolvable_names(string address, bool valid)
        {
            Assert.Equal(valid, ConnectionManager.TryValidatingIPAddress(address, out _));
        }
    }
}
