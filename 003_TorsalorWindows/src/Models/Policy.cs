/*
 * Holds the IT policy values the application applies, filled from a PolicyResponse. FromApiResult
 * creates an instance and passes the response to UpdatePolicy. UpdatePolicy copies each field,
 * uses a second response field where the first one is null, and fills defaults for unset options.
 * ApplyPolicy ends true only when the response is non-null and the copied values differ from
 * Empty. Equals and GetHashCode cover every property, which makes that comparison with Empty
 * possible.
 */
using Torsalor.Models;
using Torsalor.Utilities;

using System;
using System.Collections.Generic;

namespace Torsalor.Windows.Models
{
    /// <summary>
    /// The model that represents the IT policy for the application.
    /// </summary>
    public sealed class Policy : IEquatable<Policy>
    {
        public bool ApplyPolicy { get; private set; }

        public bool SystemStartup { get; private set; }

        public bool Autopilot { get; private set; }

        public string[] AutopilotTrustedNetworks { get; private set; }

        public bool? AutopilotTrustCabled { get; private set; }

        public bool AllowAdvancedSettings { get; private set; }

        public bool AllowQuit { get; private set; }

        public bool StartMinimized { get; private set; }

        public bool? DnsLeakPrevention { get; private set; }

        public string Protocol { get; private set; }

        public bool IsServerManaged => !string.IsNullOrEmpty(Server);

        public string Server { get; private set; }

        public bool FilterCA { get; private set; }

        public bool FilterPro { get; private set; }

        /// <summary>
        /// Updates the <see cref="Policy"/> instance from an API result.
        /// </summary>
        /// <param name="response">The api response to get the values from.</param>
        public void UpdatePolicy(PolicyResponse response)
        {
            //Set a flag that tells us the policy will have values.

            ApplyPolicy = response != null;

            // A null response sets only ApplyPolicy to false and leaves every other property as it
            // was. On a new instance those properties stay at their type defaults.
            if (!ApplyPolicy)
            {
                return;
            }

            //Startup and autopilot settings.

            SystemStartup = response.SystemStartup || response.Always_On;
            Autopilot = response.EnableAutopilot;
            // Trusted networks fall back to Trusted_Networks only when AutopilotTrustedNetworks is
            // null. Startup is enabled if either SystemStartup or Always_On is set.
            AutopilotTrustedNetworks = response.AutopilotTrustedNetworks ?? response.Trusted_Networks;
            AutopilotTrustCabled = response.AutopilotTrustCabled;

            //Options

            AllowAdvancedSettings = response.AllowAdvancedSettings is bool advancedSettings ? advancedSettings : true;
            // A missing AllowAdvancedSettings or EnableAllowQuit defaults to true, and a missing
            // StartMinimized defaults to false. These match the values Empty sets, so unset
            // options alone never make the policy differ from Empty.
            AllowQuit = response.EnableAllowQuit is bool allowQuit ? allowQuit : true;
            StartMinimized = response.StartMinimized ?? false;

            //Protection

            DnsLeakPrevention = response.DnsLeakPrevention;
            Protocol = response.Protocol;
            Server = response.Server;
            FilterCA = response.EnableFilterCA;
            FilterPro = response.FilterPro;

            // This comparison must come after every field is copied. ApplyPolicy is true here and
            // also true in Empty, so only the copied values decide the result. For example, a
            // response with only EnableAllowQuit false differs from Empty, so ApplyPolicy stays
            // true. A response whose values all equal the defaults sets it back to false.
            ApplyPolicy = !Equals(Empty);
        }

        public bool Equals(Policy other)
        {
            // Trusted networks are compared through EnumerableEquals rather than by array
            // reference. Every other property is compared directly, including the derived
            // IsServerManaged.
            return other != null
                && ApplyPolicy == other.ApplyPolicy
                && SystemStartup == other.SystemStartup
                && Autopilot == other.Autopilot
                && AutopilotTrustedNetworks.EnumerableEquals(other.AutopilotTrustedNetworks)
                && AutopilotTrustCabled == other.AutopilotTrustCabled
                && AllowAdvancedSettings == other.AllowAdvancedSettings
                && AllowQuit == other.AllowQuit
                && StartMinimized == other.StartMinimized
                && DnsLeakPrevention == other.DnsLeakPrevention
                && Protocol == other.Protocol
                && IsServerManaged == other.IsServerManaged
                && Server == other.Server
                && FilterCA == other.FilterCA
                && FilterPro == other.FilterPro;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The unchecked block lets the multiply-and-add steps wrap on overflow instead of
                // throwing, even in a checked build.
                int result = 1468124946;

                result = result * -1521134295 + ApplyPolicy.GetHashCode();
                result = result * -1521134295 + SystemStartup.GetHashCode();
                result = result * -1521134295 + Autopilot.GetHashCode();
                // The array is hashed by its newline-joined text, so arrays with the same elements
                // in the same order hash alike. A null array adds 0.
                result = result * -1521134295 + (AutopilotTrustedNetworks == null ? 0 : string.Join("\n", AutopilotTrustedNetworks).GetHashCode());
                result = result * -1521134295 + AutopilotTrustCabled.GetHashCode();
                result = result * -1521134295 + AllowAdvancedSettings.GetHashCode();
                result = result * -1521134295 + AllowQuit.GetHashCode();
                result = result * -1521134295 + StartMinimized.GetHashCode();
                result = result * -1521134295 + DnsLeakPrevention.GetHashCode();
                result = result * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Protocol);
                result = result * -1521134295 + IsServerManaged.GetHashCode();
                result = result * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Server);
                result = result * -1521134295 + FilterCA.GetHashCode();
                result = result * -1521134295 + FilterPro.GetHashCode();

                return result;
            }
        }

        /// <summary>
        /// Creates a <see cref="Policy"/> instance from an API result.
        /// </summary>
        /// <param name="response">The api response to get the values from.</param>
        public static Policy FromApiResult(PolicyResponse response)
        {
            //Responses from the API should only return values for those policies that are set.

            Policy policy = new Policy();

            // Passing null returns a Policy with ApplyPolicy false and every other value at its
            // type default, not at Empty's defaults. For example, AllowQuit is false in that case.
            policy.UpdatePolicy(response);

            return policy;
        }

        /// <summary>
        /// Creates a <see cref="Policy"/> instance with default values.
        /// </summary>
        public static Policy Empty => new Policy
        {
            ApplyPolicy = true,
            AllowAdvancedSettings = true,
            AllowQuit = true,
        };
    }
}
