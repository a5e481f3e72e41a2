/*
 * Checks, without WPF, how the app's models turn API replies into the values the screens read.
 * Policy decides when a policy applies and which settings it forces. ServerModel derives names,
 * groups, tags and coordinates from a server entry. UserModel merges a user reply with a plan
 * reply, and CyberAlarmModel sums an alarm summary. Each test builds reply objects by hand or from
 * JSON and asserts on the derived values, so the expected values here record the rules those
 * models keep.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Torsalor.Models;
using Torsalor.Windows.Models;
using Xunit;
using Point = Torsalor.Models.Point;

namespace Torsalor.Tests
{
    /// <summary>
    /// The app's models that its screens rest on (no WPF, no settings on these paths).
    /// </summary>
    public class AppModelTests
    {
        [Fact]
        public void PolicyIsAppliedOnlyWhenItDiffersFromEmpty()
        {
            // A null reply still yields a Policy object rather than throwing, with ApplyPolicy
            // false.
            Assert.False(Policy.FromApiResult(null).ApplyPolicy);
            // A reply whose values are all the defaults is no policy at all.
            Assert.False(Policy.FromApiResult(new PolicyResponse()).ApplyPolicy);
            // AllowQuit true with StartMinimized false matches the defaults as well, so it also
            // counts as no policy.
            Assert.False(Policy.FromApiResult(new PolicyResponse { AllowQuit = true, StartMinimized = false }).ApplyPolicy);

            var policy = Policy.FromApiResult(new PolicyResponse { StartMinimized = true });
            Assert.True(policy.ApplyPolicy);
            // A later null reply withdraws the policy.
            policy.UpdatePolicy(null);
            Assert.False(policy.ApplyPolicy);
        }

        [Fact]
        public void PolicyTrustedNetworksFallBackToTrustedNetworks()
        {
            var policy = Policy.FromApiResult(new PolicyResponse { Trusted_Networks = new[] { "Office" } });
            Assert.True(policy.ApplyPolicy);
            Assert.Equal(new[] { "Office" }, policy.AutopilotTrustedNetworks);

            // When both lists are given, the autopilot list wins over Trusted_Networks.
            policy = Policy.FromApiResult(new PolicyResponse { Trusted_Networks = new[] { "Office" }, AutopilotTrustedNetworks = new[] { "Home" } });
            Assert.Equal(new[] { "Home" }, policy.AutopilotTrustedNetworks);
        }

        [Fact]
        public void PolicyAlwaysOnForcesAutopilotAndStartupAndForbidsQuit()
        {
            // Always_On overrides the reply's AllowQuit true, so the policy ends with quitting
            // forbidden and autopilot and system startup on.
            var policy = Policy.FromApiResult(new PolicyResponse { Always_On = true, AllowQuit = true });
            Assert.True(policy.ApplyPolicy);
            Assert.True(policy.Autopilot);
            Assert.True(policy.SystemStartup);
            Assert.False(policy.AllowQuit);

            // Without Always_On, AllowQuit false stays false and autopilot stays off. CA_Only maps
            // to FilterCA, and a named Server makes the server managed.
            policy = Policy.FromApiResult(new PolicyResponse { AllowQuit = false, CA_Only = true, Server = "nl1" });
            Assert.False(policy.Autopilot);
            Assert.False(policy.AllowQuit);
            Assert.True(policy.FilterCA);
            Assert.True(policy.IsServerManaged);
        }

        [Fact]
        public void ServerModelGroupsByNameWithoutNumbersAndReadsLongitudeFirst()
        {
            // country_name carries a trailing number that GroupedName drops: "United States 2"
            // groups as "United States". Name keeps the number and appends the city until Group is
            // set.
            var model = ServerModel.FromServerResponse(new ServerResponse
            {
                country_name = "United States 2",
                city = "New York",
                short_name = "us2",
                location = new Point { type = "Point", coordinates = new[] { -74.0m, 40.7m } },
                is_p2p = 1,
                is_streaming = 2,
                is_b2b = 1,
                is_alarms = null
            });

            Assert.Equal("United States", model.GroupedName);
            Assert.Equal("United States 2, New York", model.Name);
            // Setting Group switches Name to the grouped form. GroupName appends a suffix taken
            // from the flags, here "-p2p".
            model.Group = true;
            Assert.Equal("United States", model.Name);
            Assert.Equal("United States-p2p", model.GroupName);
            // The coordinates are [-74.0, 40.7]: Lng reads index 0 and Lat reads index 1.
            Assert.Equal(-74.0m, model.Location.Lng);
            Assert.Equal(40.7m, model.Location.Lat);
            // Only exactly 1 sets a flag; a missing is_alarms is false.
            Assert.True(model.IsP2P);
            Assert.False(model.IsStreaming);
            Assert.False(model.IsAlarms);
            // Of the flags here, only is_p2p and is_b2b equal 1, so they give P2P and Pro, in that
            // order.
            Assert.Equal(new[] { "P2P", "Pro" }, model.Tags);

            model = ServerModel.FromServerResponse(new ServerResponse
            {
                country_name = "Netherlands",
                location = new Point { coordinates = new[] { 4.9m, 52.4m } },
                is_alarms = 1,
                is_streaming = 1
            });
            // Alarm is listed before Streaming. With streaming set and no P2P, the group suffix is
            // "-stream".
            Assert.Equal(new[] { "Alarm", "Streaming" }, model.Tags);
            Assert.Equal("Netherlands-stream", model.GroupName);
        }

        [Fact]
        public void ServerModelsEqualByNameAndFlagsHashAlike()
        {
            // Local factory whose servers differ only in ip.
            ServerModel Server(string ip) => ServerModel.FromServerResponse(new ServerResponse
            {
                country_name = "Germany",
                city = "Berlin",
                ip = ip,
                location = new Point { coordinates = new[] { 13.4m, 52.5m } }
            });

            // The same server under another address is one entry in a set.
            Assert.Equal(Server("198.51.100.1"), Server("198.51.100.2"));
            // Equal servers must also hash alike for the set to keep just one, so both Equals and
            // GetHashCode leave the ip out.
            Assert.Single(new System.Collections.Generic.HashSet<ServerModel> { Server("198.51.100.1"), Server("198.51.100.2") });
        }

        [Fact]
        public void UserModelReadsStringFlagsAndPlanStatus()
        {
            var plan = new PlanResponse { name = "Premium", is_unlimited = 1, is_trial = 0, status = "Active", next_due_date = "2027-03-01" };
            // is_b2b and has_alarms arrive as strings; "1" reads true and "0" reads false.
            var user = UserModel.FromApiResult(new UserResponse { email = "a@example.com", is_b2b = "1", has_alarms = "0" }, plan);
            Assert.True(user.IsB2B);
            Assert.False(user.HasAlarms);
            Assert.Equal(PlanStatus.Active, user.Status);
            Assert.True(user.IsUnlimited);
            Assert.False(user.IsTrial);

            // An empty string and a null both read false.
            Assert.False(UserModel.FromApiResult(new UserResponse { is_b2b = "", has_alarms = null }, plan).IsB2B);
            // "yes" reads true, so the check is not for "1" alone.
            Assert.True(UserModel.FromApiResult(new UserResponse { has_alarms = "yes" }, plan).HasAlarms);

            // UpdatePlan replaces the plan fields on the same UserModel, so status and trial
            // follow the new reply.
            user.UpdatePlan(new PlanResponse { name = "Trial", is_trial = 1, status = "Suspended" });
            Assert.Equal(PlanStatus.Suspended, user.Status);
            Assert.True(user.IsTrial);
            // An unknown status reads as Unknown, which the app treats as not active.
            user.UpdatePlan(new PlanResponse { status = "Expired" });
            Assert.Equal(PlanStatus.Unknown, user.Status);

            // Null replies throw ArgumentException, for UpdatePlan and for either argument of
            // FromApiResult.
            Assert.Throws<ArgumentException>(() => user.UpdatePlan(null));
            Assert.Throws<ArgumentException>(() => UserModel.FromApiResult(null, plan));
            Assert.Throws<ArgumentException>(() => UserModel.FromApiResult(new UserResponse(), null));
        }

        [Fact]
        public void CyberAlarmModelCountsPrioritiesAndGradesFromTheScore()
        {
            // The summary has two accounts holding 5 and 7 bytes and five priority buckets holding
            // 1 to 5. BytesProtected comes out as 5, not the total of 12. Urgent comes from bucket
            // "1" and Info from bucket "5", and Alarms is 1+2+3+4+5 = 15.
            var response = JsonConvert.DeserializeObject<AlarmSummaryResponse>(
                "{\"accounts\":[{\"bytes\":5},{\"bytes\":7}],\"score\":\"good\",\"priorities\":{\"terms\":{\"1\":1,\"2\":2,\"3\":3,\"4\":4,\"5\":5}}}");
            var model = CyberAlarmModel.FromAlarmsSummaryResponse(response);
            Assert.Equal(5, model.BytesProtected);
            Assert.Equal(1, model.Urgent);
            Assert.Equal(5, model.Info);
            Assert.Equal(15, model.Alarms);
            // A score of "good" makes all three grades Good.
            Assert.Equal(Grade.Good, model.ProtectedGrade);
            Assert.Equal(Grade.Good, model.AlarmsGrade);
            Assert.Equal(Grade.Good, model.CyberAlarmGrade);

            // Missing parts leave zero counts and an unknown grade.
            model = CyberAlarmModel.FromAlarmsSummaryResponse(new AlarmSummaryResponse { score = "excellent", priorities = new FieldValue() });
            // A reply with no accounts list still gives zero bytes rather than an exception.
            Assert.Equal(0, model.BytesProtected);
            Assert.Equal(0, model.Alarms);
            Assert.Equal(Grade.Unknown, model.CyberAlarmGrade);
        }
    }
}
