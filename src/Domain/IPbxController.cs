/*
 * Contract between the domain and a PBX backend. Callers here pick a line with PrepareConnection,
 * register handlers and then call OpenConnection. Dial and Drop act on calls, and handlers receive
 * call events, call id changes and connection state.
 */
namespace CylaRio.Domain
{
    public delegate void PbxCallEventHandler(object sender, CallEvent callEvent);

    public delegate void PbxConnectionStateHandler(object sender, ConnectionEventArgs args);

    public delegate void PbxCallIdChangedEventHandler(object sender, string oldCallId, string newCallId);

    public interface IPbxController
    {
        void PrepareConnection(string line);

        void OpenConnection();

        void CloseConnection();

        void Dial(string number, string callId);

        void Drop(string callId);

        void AddCallEventHandler(PbxCallEventHandler handler);

        void AddCallIdChangedEventHandler(PbxCallIdChangedEventHandler handler);

        void AddConnectionStateHandler(PbxConnectionStateHandler handler);
    }
}
