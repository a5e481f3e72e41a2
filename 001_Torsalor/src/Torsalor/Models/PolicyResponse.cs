/*
 * Holds client policy settings and derives three effective switches from them, where a stricter
 * server flag overrides the matching user setting.
 */
namespace Torsalor.Models
{
    public class PolicyResponse
    {
        public bool Always_On { get; set; }
        public bool CA_Only { get; set; }
        public string[] Trusted_Networks { get; set; }
        /// <summary>
        /// True when either Always_On or Autopilot is set.
        /// </summary>
        public bool EnableAutopilot
        {
            get
            {
                return this.Always_On
                    || this.Autopilot;
            }
        }
        /// <summary>
        /// Always_On forces false. Otherwise a null AllowQuit counts as allowed. With Always_On
        /// false, null gives true and false gives false, so the result is never null.
        /// </summary>
        public bool? EnableAllowQuit
        {
            get
            {
                return !this.Always_On
                    && (!this.AllowQuit.HasValue || this.AllowQuit.Value);
            }
        }
        /// <summary>
        /// True when either CA_Only or FilterCA is set.
        /// </summary>
        public bool EnableFilterCA
        {
            get
            {
                return this.CA_Only
                    || this.FilterCA;
            }
        }
        public bool SystemStartup { get; set; }
        public bool Autopilot { get; set; }
        public string[] AutopilotTrustedNetworks { get; set; }
        public bool? AutopilotTrustCabled { get; set; }
        public bool? AllowAdvancedSettings { get; set; }
        public bool? AllowQuit { get; set; }
        public bool? StartMinimized { get; set; }
        public bool? DnsLeakPrevention { get; set; }
        public string Protocol { get; set; }
        public string Server { get; set; }
        public bool FilterCA { get; set; }
        public bool FilterPro { get; set; }
    }
}
