namespace PrivoNex.Server.Client
{
    /// <summary>
    /// One announced server as a client sees it.
    /// </summary>
    public class DiscoveryItem
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
    }
}
