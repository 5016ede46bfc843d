/*
 * Unit status codes; apart from STATUS_NONE and STATUS_TEMP each value is a single distinct bit,
 * so states combine with OR.
 */
namespace ServerCheck.Enumerations
{
    public enum VNPE_UNIT_STATUS
    {
        //temp
        STATUS_TEMP = -1,

        STATUS_NONE = 0x0000,
        STATUS_CONNECT = 0x0001,
        STATUS_REC_MANUAL = 0x0002,
        STATUS_REC_CONTINUE = 0x0004,
        STATUS_REC_MOTION = 0x0008,
        STATUS_REC_ALARM = 0x0010,
        STATUS_REC_VLOSS = 0x0020,

        STATUS_REC_NORMAL = 0x0040,

        STATUS_VIDEO_LOSS = 0x0080,

        STATUS_REC_IV = 0x0100,
        STATUS_DEACTIVATE = 0x0200,
        STATUS_UNAUTHORIZED = 0x0400,  // 권한이 없다.

        STATUS_REC_AUDIO = 0x0800,
        STATUS_DEVICE_DISABLE = 0x1000,

        STATUS_REC_USER_DEFINED = 0x2000,
    }
}
