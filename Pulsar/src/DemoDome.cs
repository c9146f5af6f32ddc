namespace Pulsar
{
    /// <summary>
    /// A dome driven through a simulated controller, so the program can be tried without one.
    /// </summary>
    public class DemoDome : Dome
    {
        public DemoDome()
            : base(new DemoConnection())
        {
        }
    }
}
