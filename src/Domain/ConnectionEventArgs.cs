/*
 * Carries whether the PBX connection is now open (true) or closed.
 */
using System;

namespace CylaRio.Domain
{
    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }
}
