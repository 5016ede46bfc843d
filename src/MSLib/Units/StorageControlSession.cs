using ServerCheck.Enumerations;

namespace MSLib.Units
{
    // The control session to the storage server.
    public class StorageControlSession : ControlSession
    {
        public StorageControlSession(string ip, int port, string id, string password, VNPE_MODE mode)
            : base(ip, port, id, password, mode)
        {
        }
    }
}
