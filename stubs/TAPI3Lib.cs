// Stand-in for TAPI3Lib, the COM interop of Windows' TAPI 3, which can't be had here: only the members that
// TapiClient calls, and the line device's side (a new ITAddress, Ring, Answer, put_CallInfoString).
using System.Collections.Generic;

namespace TAPI3Lib
{
    /// <summary>
    /// These numbers differ from TAPI 3's own TAPI_EVENT bit values, so an EventFilter built from
    /// the names works with both, but raw numbers would not.
    /// </summary>
    public enum TAPI_EVENT
    {
        TE_CALLSTATE = 1,
        TE_CALLINFOCHANGE = 2
    }

    public enum CALLINFO_LONG
    {
        CIL_CALLID
    }

    public enum CALLINFO_STRING
    {
        CIS_CALLERIDNAME,
        CIS_CALLERIDNUMBER,
        CIS_CALLEDIDNAME,
        CIS_CALLEDIDNUMBER
    }

    public enum CALL_STATE
    {
        CS_IDLE,
        CS_INPROGRESS,
        CS_CONNECTED,
        CS_DISCONNECTED,
        CS_OFFERING
    }

    public enum DISCONNECT_CODE
    {
        DC_NORMAL
    }

    public delegate void ITTAPIEventNotification_EventEventHandler(TAPI_EVENT TapiEvent, object pEvent);

    public class ITCollection : List<ITAddress>
    {
    }

    public class TAPIClass
    {
        internal static readonly ITCollection AllAddresses = new ITCollection();
        private static int lastRegister = 0;
        private readonly Dictionary<int, ITAddress> registered = new Dictionary<int, ITAddress>();

        public event ITTAPIEventNotification_EventEventHandler ITTAPIEventNotification_Event_Event;

        public int EventFilter { get; set; }
        public object Addresses => AllAddresses;

        /// <summary>
        /// Initialize does nothing here, and Addresses holds whatever ITAddress objects were
        /// constructed; TAPI 3 enumerates the system's addresses when it initializes.
        /// </summary>
        public void Initialize()
        {
        }

        public int RegisterCallNotifications(ITAddress address, bool monitor, bool owner, int mediaTypes, int callbackInstance)
        {
            registered.Add(++lastRegister, address);
            address.Listeners.Add(this);
            return lastRegister;
        }

        public void UnregisterNotifications(int register)
        {
            if (registered.Remove(register, out ITAddress address))
            {
                address.Listeners.Remove(this);
            }
        }

        internal void Raise(TAPI_EVENT tapiEvent, object pEvent)
        {
            if ((EventFilter & (int)tapiEvent) != 0)
            {
                ITTAPIEventNotification_Event_Event?.Invoke(tapiEvent, pEvent);
            }
        }
    }

    public class ITAddress
    {
        internal readonly List<TAPIClass> Listeners = new List<TAPIClass>();

        public ITAddress(string addressName)
        {
            AddressName = addressName;
            TAPIClass.AllAddresses.Add(this);
        }

        public string AddressName { get; }

        public ITBasicCallControl CreateCall(string destAddress, int addressType, int mediaTypes)
        {
            return new ITCallInfo(this, null, null, destAddress);
        }

        /// <summary>
        /// An offered call here raises only TE_CALLSTATE; TAPI 3 also sends TE_CALLNOTIFICATION for
        /// a new incoming call.
        /// </summary>
        public ITCallInfo Ring(string callerId, string callerName)
        {
            return new ITCallInfo(this, callerId, callerName, null).Change(CALL_STATE.CS_OFFERING);
        }

        internal void Report(TAPI_EVENT tapiEvent, object pEvent)
        {
            foreach (TAPIClass tapi in Listeners.ToArray())
            {
                tapi.Raise(tapiEvent, pEvent);
            }
        }
    }

    public interface ITBasicCallControl
    {
        void Connect(bool sync);

        void Disconnect(DISCONNECT_CODE code);
    }

    public class ITCallInfo : ITBasicCallControl
    {
        private static int lastCallId = 0;
        private readonly int callId = ++lastCallId;
        private readonly ITAddress address;
        private readonly Dictionary<CALLINFO_STRING, string> info = new Dictionary<CALLINFO_STRING, string>();

        internal ITCallInfo(ITAddress address, string callerId, string callerName, string calledId)
        {
            this.address = address;
            info[CALLINFO_STRING.CIS_CALLERIDNUMBER] = callerId;
            info[CALLINFO_STRING.CIS_CALLERIDNAME] = callerName;
            info[CALLINFO_STRING.CIS_CALLEDIDNUMBER] = calledId;
        }

        public CALL_STATE CallState { get; private set; }

        /// <summary>
        /// The argument is ignored and the call id is always returned, unlike TAPI 3, which returns
        /// the attribute asked for.
        /// </summary>
        public int get_CallInfoLong(CALLINFO_LONG callInfo)
        {
            return callId;
        }

        public string get_CallInfoString(CALLINFO_STRING callInfo)
        {
            return info.GetValueOrDefault(callInfo);
        }

        public void put_CallInfoString(CALLINFO_STRING callInfo, string value)
        {
            info[callInfo] = value;
            address.Report(TAPI_EVENT.TE_CALLINFOCHANGE, new ITCallInfoChangeEvent { Call = this });
        }

        public void Connect(bool sync)
        {
            Change(CALL_STATE.CS_INPROGRESS);
        }

        public void Answer()
        {
            Change(CALL_STATE.CS_CONNECTED);
        }

        public void Disconnect(DISCONNECT_CODE code)
        {
            Change(CALL_STATE.CS_DISCONNECTED);
        }

        internal ITCallInfo Change(CALL_STATE state)
        {
            CallState = state;
            address.Report(TAPI_EVENT.TE_CALLSTATE, new ITCallStateEvent { Call = this });
            return this;
        }
    }

    public class ITCallStateEvent
    {
        public ITCallInfo Call { get; internal set; }
    }

    public class ITCallInfoChangeEvent
    {
        public ITCallInfo Call { get; internal set; }
    }
}
