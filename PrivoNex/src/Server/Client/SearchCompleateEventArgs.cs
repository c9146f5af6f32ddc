/*
 * Event data that carries the list of DiscoveryItem entries gathered when a search completes.
 */
using System;
using System.Collections.Generic;

namespace PrivoNex.Server.Client
{
    public class SearchCompleateEventArgs : EventArgs
    {
        public List<DiscoveryItem> FoundServers { get;  }
        public SearchCompleateEventArgs(List<DiscoveryItem> found)
        {
            FoundServers = found;
        }       
    }
}
