/*
 * Holds one call's state change as the controller reports it: call id, state name, time, and both
 * parties' numbers and names. State is a plain string, not CallEventState, and the tests compare
 * it with names such as "Ringing".
 */
using System;

namespace CylaRio.Domain
{
    public enum CallEventState
    {
        Ringing,
        Alerting,
        Connected,
        Disconnected
    }

    public class CallEvent
    {
        public CallEvent(string callId, string state, DateTime time, string called, string calledName, string caller, string callerName)
        {
            CallId = callId;
            State = state;
            Time = time;
            Called = called;
            CalledName = calledName;
            Caller = caller;
            CallerName = callerName;
        }

        public string CallId { get; }
        public string State { get; }
        public DateTime Time { get; }
        public string Called { get; }
        public string CalledName { get; }
        public string Caller { get; }
        public string CallerName { get; }
    }
}
