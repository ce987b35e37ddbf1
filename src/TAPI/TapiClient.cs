/*
 * Does the same job as AddTapiClient on the TAPI 3 COM library, turning call-state and
 * call-info-change events into domain CallEvents for one registered handler. The constructor
 * initializes TAPI, limits events to those two kinds, and subscribes HandleTapiEvent. SetLine
 * picks an address by name and registers call notifications on it. It keeps the registration
 * number that Close and a later SetLine unregister. Dial and Drop work on the one call this
 * instance last created.
 */
using System;
using System.Collections.Generic;
using CylaRio.Domain;
using TAPI3Lib;

namespace CylaRio.TAPI
{
    public class TapiClient
    {
        private TAPIClass tapi = null;
        private ITAddress line = null;
        private int registration = 0;
        private PbxCallEventHandler CallEvent;
        private ITBasicCallControl call = null;

        public TapiClient()
        {
            tapi = new TAPIClass();
            tapi.Initialize();
            tapi.EventFilter = (int)(TAPI_EVENT.TE_CALLSTATE | TAPI_EVENT.TE_CALLINFOCHANGE);
            tapi.ITTAPIEventNotification_Event_Event += HandleTapiEvent;
        }

        public void Close()
        {
            line = null;

            // Zero marks "nothing registered", so calling Close again is harmless.
            if (registration != 0) 
            {
                tapi.UnregisterNotifications(registration);
                registration = 0;
            }
        }

        /// <summary>
        /// Both branches read the call id and both parties' numbers and names afresh from the call,
        /// so each CallEvent carries the call's current information.
        /// </summary>
        private void HandleTapiEvent(TAPI_EVENT tapiEvent, object pEvent)
        {
            switch (tapiEvent)
            {
                case TAPI_EVENT.TE_CALLSTATE:
                    ITCallStateEvent e = pEvent as ITCallStateEvent;

                    string callId = e.Call.get_CallInfoLong(CALLINFO_LONG.CIL_CALLID).ToString();
                    string caller = e.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLERIDNUMBER);
                    string callerName = e.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLERIDNAME);
                    string calledName = e.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLEDIDNAME);
                    string called = e.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLEDIDNUMBER);
                    
                    // The state is matched by its enum name. CS_OFFERING becomes Ringing and
                    // CS_INPROGRESS becomes Alerting. States such as CS_IDLE or CS_HOLD fall to
                    // default and produce no event.
                    switch (e.Call.CallState.ToString())
                    {
                        case "CS_OFFERING":
                            CallEvent.Invoke(this, new CallEvent(callId, CallEventState.Ringing.ToString(), DateTime.Now, called, calledName, caller, callerName));
                            break;
                        case "CS_INPROGRESS":
                            CallEvent.Invoke(this, new CallEvent(callId, CallEventState.Alerting.ToString(), DateTime.Now, called, calledName, caller, callerName));
                            break;
                        case "CS_CONNECTED":
                            CallEvent.Invoke(this, new CallEvent(callId, CallEventState.Connected.ToString(), DateTime.Now, called, calledName, caller, callerName));
                            break;
                        case "CS_DISCONNECTED":
                            CallEvent.Invoke(this, new CallEvent(callId, CallEventState.Disconnected.ToString(), DateTime.Now, called, calledName, caller, callerName));
                            break;
                        default:
                            break;
                    }
                    break;
                case TAPI_EVENT.TE_CALLINFOCHANGE:
                    ITCallInfoChangeEvent eChange = pEvent as ITCallInfoChangeEvent;
                    string cid = eChange.Call.get_CallInfoLong(CALLINFO_LONG.CIL_CALLID).ToString();

                    string changedCaller = eChange.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLERIDNUMBER);
                    string changedCallerName = eChange.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLERIDNAME);
                    string changedCalledName = eChange.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLEDIDNAME);
                    string changedCalled = eChange.Call.get_CallInfoString(CALLINFO_STRING.CIS_CALLEDIDNUMBER);

                    // An info change on a connected call is re-sent as another Connected event
                    // with the updated numbers and names. A handler can therefore see Connected
                    // more than once for the same call id. Changes in any other state are dropped.
                    if ("CS_CONNECTED".Equals(eChange.Call.CallState.ToString()))
                    {
                        CallEvent.Invoke(this, new CallEvent(cid, CallEventState.Connected.ToString(), DateTime.Now, changedCalled, changedCalledName, changedCaller, changedCallerName));
                    }
                    break;
            }
        }

        public void Dial(string number)
        {
            if (line == null) return;

            // The call is stored before Connect so Drop can reach it. Connect(false) is the
            // asynchronous form and returns before the call is answered.
            call = line.CreateCall(number, 1, 8);
            call.Connect(false);
        }

        public void Drop()
        {
            if (call != null)
            {
                call.Disconnect(DISCONNECT_CODE.DC_NORMAL);
                call = null;
            }
        }

        public List<string> GetLines()
        {
            List<string> lines = new List<string>();
            foreach (ITAddress lineDevice in (tapi.Addresses as ITCollection))
            {
                lines.Add(lineDevice.AddressName);
            }

            return lines;
        }

        public void SetLine(string address)
        {
            // The old address's notifications are unregistered before the search. The registration
            // field is overwritten below only when a matching name is found.
            if (line != null)
            {
                line = null;
                if (registration != 0)
                {
                    tapi.UnregisterNotifications(registration);
                }
            }

            foreach (ITAddress lineDevice in (tapi.Addresses as ITCollection))
            {
                if (lineDevice.AddressName.Equals(address))
                {
                    line = lineDevice;
                    break;
                }
            }

            if (line != null)
            {
                // Notifications are requested only for the matched address. The returned number is
                // what Close and the next SetLine pass to UnregisterNotifications.
                registration = tapi.RegisterCallNotifications(line, true, true, 8, 2);
            }
        }

        public void AddCallEventHandler(PbxCallEventHandler handler)
        {
            CallEvent = handler;
        }
    }
}
