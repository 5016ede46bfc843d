/*
 * Debug levels; L5_Information is set explicitly to 5.
 */
namespace MSLib.Debugger
{
    public enum DebugLevel
    {
        L5_Information = 5
    }
}
