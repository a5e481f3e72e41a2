/*
 * Tests pin the behaviour of small helpers: enum parsing, sequence comparison, adapter
 * classification, byte formatting and the JSON form of an e-mail login request. Each test calls a
 * helper directly with fixed inputs and shares no state with the others.
 */
using System.Net.NetworkInformation;
using System.Security;
using Newtonsoft.Json;
using Torsalor.Models;
using Torsalor.Net;
using Torsalor.OpenVPN;
using Torsalor.Utilities;
using Xunit;

namespace Torsalor.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void TryParseEnumHonoursCaseAndRejectsUnknownNames()
        {
            // Case is ignored only when the flag is true, so "state" parses only with it. Unknown
            // names, numeric strings and null all give null instead of throwing.
            Assert.Equal(OpenVPNMessageType.State, "state".TryParseEnum<OpenVPNMessageType>(true));
            Assert.Null("state".TryParseEnum<OpenVPNMessageType>());
            Assert.Equal(OpenVPNMessageType.State, "State".TryParseEnum<OpenVPNMessageType>());
            Assert.Null("IKEv2".TryParseEnum<OpenVPNMessageType>(true));
            Assert.Null("7".TryParseEnum<OpenVPNMessageType>());
            Assert.Null(((string)null).TryParseEnum<OpenVPNMessageType>());
        }

        [Fact]
        public void EnumerableEqualsTreatsNullsApart()
        {
            // Null equals only null, even an empty array differs from null, and order matters.
            Assert.True(((string[])null).EnumerableEquals(null));
            Assert.False(new[] { "a" }.EnumerableEquals(null));
            Assert.False(((string[])null).EnumerableEquals(new string[0]));
            Assert.True(new[] { "a", "b" }.EnumerableEquals(new[] { "a", "b" }));
            Assert.False(new[] { "a", "b" }.EnumerableEquals(new[] { "b", "a" }));
        }

        [Fact]
        public void MobileBroadbandAdaptersAreData()
        {
            // Both Wwanpp types count as data, while Wman stays Unknown.
            Assert.Equal(ConnectionType.Data, new Adapter(NetworkInterfaceType.Wwanpp).GetConnectionType());
            Assert.Equal(ConnectionType.Data, new Adapter(NetworkInterfaceType.Wwanpp2).GetConnectionType());
            Assert.Equal(ConnectionType.Unknown, new Adapter(NetworkInterfaceType.Wman).GetConnectionType());
        }

        /// <summary>
        /// A minimal NetworkInterface that only supplies its type, so that GetConnectionType is
        /// tested on that value alone.
        /// </summary>
        private sealed class Adapter : NetworkInterface
        {
            public Adapter(NetworkInterfaceType type) { NetworkInterfaceType = type; }
            public override NetworkInterfaceType NetworkInterfaceType { get; }
        }

        [Fact]
        public void FormatBytesPicksTheLargestWholeUnit()
        {
            Assert.Equal("0 B", 0L.FormatBytes());
            Assert.Equal("1023 B", 1023L.FormatBytes());
            // 1536 × 1024 = 1,572,864 bytes = 1.5 MB. The expected text is built with the current
            // culture so its decimal separator matches.
            Assert.Equal(1.5.ToString("0.##") + " MB", (1536L * 1024).FormatBytes());
        }

        [Fact]
        public void EmailLoginRequestSerializesItsPasswordAsTextAndKeepsIt()
        {
            // SecureString has no string constructor, so the password is built one character at a
            // time.
            var password = new SecureString();
            foreach (var c in "p@ss") { password.AppendChar(c); }

            var json = JsonConvert.SerializeObject(new EmailLoginRequest("user@vpn.test", password));

            // The properties come out with lowercase names, and the password appears as plain
            // text.
            Assert.Equal("{\"email\":\"user@vpn.test\",\"password\":\"p@ss\"}", json);
            // The caller's password stays usable after it was sent.
            Assert.Equal(4, password.Length);
        }
    }
}
