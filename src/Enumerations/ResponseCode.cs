/*
 * Codes for connect, login and heartbeat outcomes that ControlSession raises.
 */
namespace ServerCheck.Enumerations
{
    public enum ResponseCode
    {
        Default,
        Connect_Failed,
        Authenticate_OK,
        Authenticate_Failed,
        MediaInfo_OK,
        HeartBeat_Ok,
        HeartBeat_Failed
    }
}
