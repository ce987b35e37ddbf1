/*
 * Drives TapiClient against the TAPI 3 stub, playing the device's side through ITAddress and
 * checking the CallEvents the client reports. xUnit builds a new client and event list for each
 * test. The stub's address list is static, though, so each test uses its own address name.
 */
using System.Collections.Generic;
using System.Linq;
using CylaRio.Domain;
using CylaRio.TAPI;
using TAPI3Lib;
using Xunit;

namespace CylaRio.Tests
{
    public class TapiClientTests
    {
        private readonly List<CallEvent> events = new List<CallEvent>();
        private readonly TapiClient client = new TapiClient();

        public TapiClientTests()
        {
            client.AddCallEventHandler((sender, callEvent) => events.Add(callEvent));
        }

        [Fact]
        public void IncomingCallRingsConnectsAndReportsChangedInfo()
        {
            ITAddress address = new ITAddress("Address 1");
            client.SetLine("Address 1");
            ITCallInfo call = address.Ring("5550100", "Ann");
            call.Answer();
            call.put_CallInfoString(CALLINFO_STRING.CIS_CALLERIDNAME, "Ann Lee");
            Assert.Contains("Address 1", client.GetLines());
            // A caller-name change re-reports the call in its current state, so Connected appears
            // twice, the second time with the new name.
            Assert.Equal(new[] { "Ringing", "Connected", "Connected" }, events.Select(callEvent => callEvent.State));
            Assert.Equal(new[] { "Ann", "Ann", "Ann Lee" }, events.Select(callEvent => callEvent.CallerName));
            Assert.All(events, callEvent => Assert.Equal("5550100", callEvent.Caller));
        }

        [Fact]
        public void DialReportsAlertingDropDisconnectsAndAfterCloseNothingIsReported()
        {
            ITAddress address = new ITAddress("Address 2");
            client.SetLine("Address 2");
            client.Dial("5550199");
            client.Drop();
            client.Close();
            address.Ring("5550100", "Ann");
            // A dialed call is reported as Alerting. The ring after Close must produce no event,
            // so the list stops at Disconnected.
            Assert.Equal(new[] { "Alerting", "Disconnected" }, events.Select(callEvent => callEvent.State));
            Assert.All(events, callEvent => Assert.Equal("5550199", callEvent.Called));
        }
    }
}
