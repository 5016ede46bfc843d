/*
 * Login mode, sent as an int in ControlSession's login body.
 */
namespace ServerCheck.Enumerations
{
    public enum VNPE_MODE
    {
        MODE_WEB_SETUP
    }
}
