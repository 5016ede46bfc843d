/*
 * MREQ request types, each a distinct bit, so types can combine.
 */
namespace ServerCheck.Enumerations
{
    public enum VNP_MREQ_MTYPE
    {
        MREQ_LIVE = 0x0001,
        MREQ_SEARCH = 0x0002,
        MREQ_BACKUP = 0x0004,

        MREQ_SEARCH_DEVICE = 0x0008,
        MREQ_BACKUP_DEVICE = 0x0010
    }
}
