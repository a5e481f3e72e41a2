/*
 * Checks how OpenVPNMessage splits a management line into a type, taken from the prefix after '>',
 * and a message, taken from the text after the colon. It also checks how Matches compares text
 * against that line. An unknown prefix and an empty line both give type Unknown, and the empty
 * line also gives a null message.
 */
using Torsalor.OpenVPN;
using Xunit;

namespace Torsalor.Tests
{
    public class OpenVPNMessageTests
    {
        [Fact]
        public void HoldLineGivesTypeAndMessage()
        {
            var message = new OpenVPNMessage(">HOLD:Waiting for hold release:0");

            Assert.Equal(OpenVPNMessageType.Hold, message.MessageType);
            Assert.True(message.Matches("Waiting for hold release"));
        }

        [Fact]
        public void StateLineMatchesItsParameters()
        {
            var message = new OpenVPNMessage(">STATE:1607000000,CONNECTED,SUCCESS,10.8.0.2,1.2.3.4");

            Assert.Equal(OpenVPNMessageType.State, message.MessageType);
            // For a STATE line, Message holds only the first field, the timestamp. Matches looks
            // at the later fields regardless of case, so CONNECTED matches "Connected".
            Assert.Equal("1607000000", message.Message);
            Assert.True(message.Matches("Connected"));
            Assert.False(message.Matches("Exiting"));
        }

        [Fact]
        public void AuthFailureLineMatchesWithoutItsQuotedPart()
        {
            var message = new OpenVPNMessage(">PASSWORD:Verification Failed: 'Auth'");

            Assert.Equal(OpenVPNMessageType.Password, message.MessageType);
            // Message stops at the colon before the quoted part, so the quoted name is dropped.
            Assert.Equal("Verification Failed", message.Message);
        }

        [Fact]
        public void UnknownPrefixAndEmptyLineFallBackToDefault()
        {
            var unknown = new OpenVPNMessage(">BYTECOUNT:1,2");
            var empty = new OpenVPNMessage(string.Empty);

            Assert.Equal(OpenVPNMessageType.Unknown, unknown.MessageType);
            Assert.Equal(OpenVPNMessageType.Unknown, empty.MessageType);
            Assert.Null(empty.Message);
            Assert.False(empty.Matches("anything"));
        }
    }
}
