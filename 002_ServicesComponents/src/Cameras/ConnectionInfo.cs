/*
 * Holds an address and port pair that is fixed once constructed, since both setters are private.
 */
namespace Services.Components.Cameras
{
    public class ConnectionInfo
    {
        public ConnectionInfo(string address, int port)
        {
            this.Address = address;
            this.Port = port;
        }

        public string Address { get; private set; }

        public int Port { get; private set; }
    }
}
