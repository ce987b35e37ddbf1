/*
 * Turns AddTapi's process-wide call events into domain CallEvents for one registered handler. The
 * static constructor runs once per process: it initializes TapiApp and ties its shutdown to
 * process exit, so every instance shares that one TapiApp. A caller picks a line by name with
 * SetLine, registers a handler, and calls Open to subscribe. Incoming, outgoing, connected and
 * disconnected events then pass through CreateEvent to the handler. Close unsubscribes and closes
 * the line.
 */
using CylaRio.Domain;
using System;
using System.Collections.Generic;
using Traysoft.AddTapi;

namespace CylaRio.TAPI
{
    public class AddTapiClient
    {
        static AddTapiClient()
        {
            TapiApp.SerialNumber = "YOUR-ADDTAPI-SERIAL-NUMBER";
            TapiApp.Initialize("CallerID");
            // Shutdown is tied to process exit rather than to Close, because TapiApp is shared by
            // every instance.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => TapiApp.Shutdown();
        }

        private TapiCall call = null;
        private TapiLine line = null;
        /// <summary>
        /// There is one handler slot. Every On* method invokes it directly, so AddCallEventHandler
        /// must set it before Open lets events through.
        /// </summary>
        private PbxCallEventHandler CallEventHandler;

        public void Open()
        {
            TapiApp.CallInfo += new TapiCallInfoEventHandler(CallInfoChanged);
            TapiApp.LineClosed += new TapiEventHandler(OnLineClosed);
            TapiApp.LineRemoved += new TapiEventHandler(OnLineClosed);
            TapiApp.IncomingCall += new TapiEventHandler(OnIncomingCall);
            TapiApp.CallConnected += new TapiEventHandler(OnCallConnected);
            TapiApp.CallDisconnected += new TapiEventHandler(OnCallDisconnected);
            TapiApp.OutgoingCall += new TapiEventHandler(OnOutgoingCall);
        }

        private void OnOutgoingCall(object sender, TapiEventArgs args)
        {
            CallEvent call = CreateEvent(CallEventState.Alerting, args);
            CallEventHandler.Invoke(this, call);
        }

        void CallInfoChanged(object sender, TapiCallInfoEventArgs args)
        {
        }

        private void OnIncomingCall(object sender, TapiEventArgs args)
        {
            CallEvent call = CreateEvent(CallEventState.Ringing, args);
            CallEventHandler.Invoke(this, call);
        }

        private void OnCallDisconnected(object sender, TapiEventArgs args)
        {
            CallEvent call = CreateEvent(CallEventState.Disconnected, args);
            CallEventHandler.Invoke(this, call);
        }

        private void OnCallConnected(object sender, TapiEventArgs args)
        {
            CallEvent call = CreateEvent(CallEventState.Connected, args);
            CallEventHandler.Invoke(this, call);
        }

        /// <summary>
        /// The state is sent as the enum name, so Ringing becomes "Ringing". The timestamp is local
        /// time at handling, not at the call.
        /// </summary>
        private CallEvent CreateEvent(CallEventState state, TapiEventArgs args)
        {
            string callId = args.Call.CallID.ToString();

            string caller = args.Call.CallerID;
            string callerName = args.Call.CallerIDName;
            string called = args.Call.CalledID;
            string calledName = args.Call.CalledIDName;

            return new CallEvent(callId, state.ToString(), DateTime.Now, called, calledName, caller, callerName);
        }

        /// <summary>
        /// This handles both LineClosed and LineRemoved. It forgets the line only when the event
        /// concerns it, and Dial then does nothing until SetLine finds a line again.
        /// </summary>
        private void OnLineClosed(object sender, TapiEventArgs args)
        {
            if (args.Line.Equals(line))
            {
                line = null;
            }
        }

        public void Close()
        {
            TapiApp.CallInfo -= CallInfoChanged;
            TapiApp.LineClosed -= OnLineClosed;
            TapiApp.LineRemoved -= OnLineClosed;
            TapiApp.IncomingCall -= OnIncomingCall;
            TapiApp.CallConnected -= OnCallConnected;
            TapiApp.CallDisconnected -= OnCallDisconnected;
            TapiApp.OutgoingCall -= OnOutgoingCall;

            if (line != null)
            {
                line.Close();
                line = null;
            }
        }

        public void Dial(string number)
        {
            if (line == null) return;

            // The call is kept so Drop can disconnect it. Dialing again replaces it, and incoming
            // calls are never stored here.
            call = line.Dial(number, false);
        }

        public void Drop()
        {
            if (call != null)
            {
                call.Disconnect();
                call = null;
            }
        }

        public List<string> GetLines()
        {
            List<string> lines = new List<string>();
            foreach (TapiLine current in TapiApp.Lines)
            {
                lines.Add(current.Name);
            }

            return lines;
        }

        public void SetLine(string address)
        {
            // The previous line is closed first, so at most one is held. If no name below matches
            // exactly, line stays null.
            if (line != null)
            {
                line.Close();
                line = null;
            }

            foreach (TapiLine current in TapiApp.Lines)
            {
                if (current.Name.Equals(address))
                {
                    line = current;

                    if (!line.IsOpen)
                    {
                        current.Open(true, null);
                    }

                    break;
                }
            }
        }

        public void AddCallEventHandler(PbxCallEventHandler handler)
        {
            CallEventHandler = handler;
        }
    }
}
