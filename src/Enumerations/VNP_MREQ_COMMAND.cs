/*
 * Command codes for an MREQ request: zero opens, one closes.
 */
namespace ServerCheck.Enumerations
{
    public enum VNP_MREQ_COMMAND
    {
        MREQ_OPEN = 0,
        MREQ_CLOSE = 1,
    }
}
