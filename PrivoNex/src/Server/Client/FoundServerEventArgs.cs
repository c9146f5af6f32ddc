/*
 * Event data that carries the DiscoveryItem of one server that was found.
 */
using System;

namespace PrivoNex.Server.Client
{
    public class FoundServerEventArgs : EventArgs
    {
        public DiscoveryItem Server { get; set; }
        public FoundServerEventArgs(DiscoveryItem value)
        {
            Server = value;
        }
    }
}
