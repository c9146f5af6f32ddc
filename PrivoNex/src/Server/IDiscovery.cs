/*
 * Discovery that is started with ServerOptions and can later be stopped.
 */
namespace PrivoNex.Server
{
    public interface IDiscovery
    {
        void Start(ServerOptions options);
        void Stop();
    }
}
