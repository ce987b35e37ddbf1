// Stand-in for Traysoft AddTapi, a commercial TAPI library that can't be had here: only the members that
// AddTapiClient calls, and the line device's side (a new TapiLine, Ring, Answer). It holds no serial key.
using System;
using System.Collections.Generic;

namespace Traysoft.AddTapi
{
    public delegate void TapiEventHandler(object sender, TapiEventArgs args);

    public delegate void TapiCallInfoEventHandler(object sender, TapiCallInfoEventArgs args);

    public class TapiEventArgs : EventArgs
    {
        public TapiEventArgs(TapiLine line, TapiCall call)
        {
            Line = line;
            Call = call;
        }

        public TapiLine Line { get; }
        public TapiCall Call { get; }
    }

    public class TapiCallInfoEventArgs : EventArgs
    {
    }

    public static class TapiApp
    {
        public static string SerialNumber { get; set; }
        public static List<TapiLine> Lines { get; } = new List<TapiLine>();

        public static event TapiCallInfoEventHandler CallInfo;
        public static event TapiEventHandler LineClosed, LineRemoved, IncomingCall, OutgoingCall, CallConnected, CallDisconnected;

        /// <summary>
        /// Initialize does nothing in this stub, so lines exist only once a TapiLine is
        /// constructed; the real TapiApp.Initialize starts TAPI and fills Lines from the installed
        /// line devices.
        /// </summary>
        public static void Initialize(string appName)
        {
        }

        public static void Shutdown()
        {
            foreach (TapiLine line in Lines)
            {
                line.Close();
            }
        }

        internal static void OnLineClosed(TapiEventArgs args) => LineClosed?.Invoke(null, args);
        internal static void OnIncomingCall(TapiEventArgs args) => IncomingCall?.Invoke(null, args);
        internal static void OnOutgoingCall(TapiEventArgs args) => OutgoingCall?.Invoke(null, args);
        internal static void OnCallConnected(TapiEventArgs args) => CallConnected?.Invoke(null, args);
        internal static void OnCallDisconnected(TapiEventArgs args) => CallDisconnected?.Invoke(null, args);
    }

    public class TapiLine
    {
        public TapiLine(string name)
        {
            Name = name;
            TapiApp.Lines.Add(this);
        }

        public string Name { get; }
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Both arguments are ignored here and only IsOpen is set; the real method opens the TAPI
        /// line device.
        /// </summary>
        public void Open(bool owner, object handler)
        {
            IsOpen = true;
        }

        public void Close()
        {
            Raise(TapiApp.OnLineClosed, null);
            IsOpen = false;
        }

        public TapiCall Dial(string number, bool wait)
        {
            return Raise(TapiApp.OnOutgoingCall, new TapiCall(this, null, null, number));
        }

        public TapiCall Ring(string callerId, string callerName)
        {
            return Raise(TapiApp.OnIncomingCall, new TapiCall(this, callerId, callerName, null));
        }

        internal TapiCall Raise(Action<TapiEventArgs> report, TapiCall call)
        {
            if (IsOpen)
            {
                report(new TapiEventArgs(this, call));
            }

            return call;
        }
    }

    public class TapiCall
    {
        private static int lastCallId = 0;
        private readonly TapiLine line;

        internal TapiCall(TapiLine line, string callerId, string callerIdName, string calledId)
        {
            this.line = line;
            CallID = ++lastCallId;
            CallerID = callerId;
            CallerIDName = callerIdName;
            CalledID = calledId;
        }

        public int CallID { get; }
        public string CallerID { get; }
        public string CallerIDName { get; }
        public string CalledID { get; }
        public string CalledIDName { get; }

        public void Answer()
        {
            line.Raise(TapiApp.OnCallConnected, this);
        }

        public void Disconnect()
        {
            line.Raise(TapiApp.OnCallDisconnected, this);
        }
    }
}
