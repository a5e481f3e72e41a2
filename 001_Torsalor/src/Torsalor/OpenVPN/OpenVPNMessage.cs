/*
 * Parses one management-interface line into a type from the text before the first colon, a message
 * from the first comma field after it and the other comma fields as trimmed parameters, and tests
 * whether the line matches a known text.
 */
using Torsalor.Utilities;
using System.Linq;

namespace Torsalor.OpenVPN
{
    public sealed class OpenVPNMessage
    {
        public OpenVPNMessageType MessageType { get; }
        public string Message { get; }
        public string[] MessageData { get; }
        public string[] MessageParameters { get; }

        /// <summary>
        /// Returns true if OpenVPN message is <paramref name="value"/>, will also search for <paramref name="value"/> inside
        /// MessageType.State message paramerters.
        /// </summary>
        public bool Matches(string value)
        {
            if (Message != null)
            {
                // State lines carry the state name as a parameter: ">STATE:1234,CONNECTED,SUCCESS"
                // has Message "1234" and parameters CONNECTED and SUCCESS, so Matches("Connected")
                // is true.
                if (MessageType == OpenVPNMessageType.State && MessageParameters != null? MessageParameters.Any(p => p.Equals(value, System.StringComparison.CurrentCultureIgnoreCase)) : false)
                {
                    return true;
                }
                else
                {
                    return Message.Equals(value, System.StringComparison.InvariantCultureIgnoreCase);
                }
            }
            return false;
        }

        public OpenVPNMessage(string data)
        {
            // Input that fails this check leaves every property unset, so Matches returns false.
            if (data.NullOrEmpty()) { return; }

            string[] dataSplit = data.Split(':');

            this.MessageType = dataSplit[0].Replace(">", string.Empty).TryParseEnum<OpenVPNMessageType>(true).GetValueOrDefault();
            this.MessageData = dataSplit;

            if (dataSplit.Length > 1)
            {
                // Only the field between the first and second colon is parsed;
                // ">PASSWORD:Verification Failed: 'Auth'" gives Message "Verification Failed".
                string[] splitData = dataSplit[1].Trim().Split(',');

                this.Message = splitData.FirstOrDefault();
                this.MessageParameters = splitData.Skip(1).Select(e => e.Trim()).ToArray();
            }
        }

        public override string ToString() => $"{this.MessageType}: {this.Message}{(this.MessageParameters == null || !this.MessageParameters.Any() ? null : " (" + string.Join(", ", this.MessageParameters) + ")")}";
    }
}
