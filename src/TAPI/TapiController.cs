/*
 * Implements IPbxController over AddTapiClient, so calls must come in order. PrepareConnection
 * creates the client and selects the line. It must precede AddCallEventHandler, OpenConnection,
 * Dial and Drop, which all use the client directly. AddConnectionStateHandler must precede
 * OpenConnection and CloseConnection, which report true or false to it.
 */
using CylaRio.Domain;

namespace CylaRio.TAPI
{
    public class TapiController : IPbxController
    {
        private PbxCallEventHandler CallEvent;
        private PbxConnectionStateHandler ConnectionState;

        private AddTapiClient tapiClient;

        public void PrepareConnection(string line)
        {
            tapiClient = new AddTapiClient();
            tapiClient.SetLine(line);
        }

        public void OpenConnection()
        {
            tapiClient.Open();
            // This reports connected even when SetLine matched no line.
            ConnectionState.Invoke(this, new ConnectionEventArgs(true));
        }

        public void CloseConnection()
        {
            if (tapiClient == null) return;

            tapiClient.Close();
            tapiClient = null;
            ConnectionState.Invoke(this, new ConnectionEventArgs(false));
        }

        public void Dial(string number, string callId)
        {
            // callId is not used, because the client tracks only the call it last dialed.
            tapiClient.Dial(number);
        }

        public void Drop(string callId)
        {
            tapiClient.Drop();
        }

        public void AddCallEventHandler(PbxCallEventHandler handler)
        {
            CallEvent = handler;
            tapiClient.AddCallEventHandler(CallEvent);
        }

        public void AddCallIdChangedEventHandler(PbxCallIdChangedEventHandler handler)
        {
        }

        public void AddConnectionStateHandler(PbxConnectionStateHandler handler)
        {
            ConnectionState = handler;
        }
    }
}
