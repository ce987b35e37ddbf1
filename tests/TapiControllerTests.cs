/*
 * Checks TapiController through IPbxController against the AddTapi stub, using TapiLine.Ring and
 * TapiCall.Answer to act as the line device. TapiApp's line list and events are static, so each
 * test names its lines uniquely and parallel test runs are turned off. Each test instance gets a
 * fresh controller and collects the connection states and call events it reports.
 */
using System.Collections.Generic;
using System.Linq;
using CylaRio.Domain;
using CylaRio.TAPI;
using Traysoft.AddTapi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CylaRio.Tests
{
    public class TapiControllerTests
    {
        private readonly List<CallEvent> events = new List<CallEvent>();
        private readonly List<bool> states = new List<bool>();
        private readonly IPbxController controller = new TapiController();

        public TapiControllerTests()
        {
            controller.AddConnectionStateHandler((sender, args) => states.Add(args.Connected));
        }

        /// <summary>
        /// Follows the same order as Program: pick the line, add the call handler, then open. Each
        /// call to this helper adds another handler.
        /// </summary>
        private void Open(string line)
        {
            controller.PrepareConnection(line);
            controller.AddCallEventHandler((sender, callEvent) => events.Add(callEvent));
            controller.OpenConnection();
        }

        [Fact]
        public void ListsTheLines()
        {
            new TapiLine("List 1");
            // Uses Contains rather than Equal because lines made by other tests stay in the static
            // list.
            Assert.Contains("List 1", new AddTapiClient().GetLines());
        }

        [Fact]
        public void OpenReportsConnectedAndAfterCloseARingReportsNothing()
        {
            TapiLine line = new TapiLine("Close 1");
            Open("Close 1");
            controller.CloseConnection();
            line.Ring("5550100", "Ann");
            Assert.Equal(new[] { true, false }, states);
            Assert.Empty(events);
        }

        [Fact]
        public void IncomingCallRingsThenConnects()
        {
            TapiLine line = new TapiLine("Ring 1");
            Open("Ring 1");
            line.Ring("5550100", "Ann").Answer();
            Assert.Equal(new[] { "Ringing", "Connected" }, events.Select(callEvent => callEvent.State));
            Assert.All(events, callEvent => Assert.Equal(("5550100", "Ann"), (callEvent.Caller, callEvent.CallerName)));
        }

        [Fact]
        public void DialReportsAlertingAndDropDisconnectsThatCall()
        {
            new TapiLine("Dial 1");
            Open("Dial 1");
            // Drop with no call dialed yet must raise nothing.
            controller.Drop(null);
            Assert.Empty(events);
            controller.Dial("5550199", null);
            controller.Drop(null);
            Assert.Equal(new[] { "Alerting", "Disconnected" }, events.Select(callEvent => callEvent.State));
            // Both events must carry the id of the dialed call and its number.
            Assert.All(events, callEvent => Assert.Equal((events[0].CallId, "5550199"), (callEvent.CallId, callEvent.Called)));
        }

        [Fact]
        public void AConnectionOpenedAgainReportsEachCallOnce()
        {
            new TapiLine("Reopen 1");
            TapiLine line = new TapiLine("Reopen 2");
            Open("Reopen 1");
            controller.CloseConnection();
            Open("Reopen 2");
            line.Ring("5550100", "Ann");
            // Open has added a second handler and the first line was closed, yet one ring must
            // give exactly one event.
            Assert.Single(events);
        }

        [Fact]
        public void DialOnALineThatNoDeviceHasReportsNothing()
        {
            // No TapiLine has this name, so dialing must neither throw nor report anything.
            Open("No such line");
            controller.Dial("5550199", null);
            Assert.Empty(events);
        }
    }
}
