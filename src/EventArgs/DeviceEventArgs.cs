/*
 * Carries the ResponseCode that ControlSession hands to each Response handler.
 */
using ServerCheck.Enumerations;

namespace ServerCheck.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public ResponseCode ResponseCode { get; set; }
    }
}
