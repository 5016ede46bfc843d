/*
 * Video source kinds; None is zero, the others numbered one to three.
 */
namespace ServerCheck.Enumerations
{
    public enum VideoSource
    {
        None = 0,
        Live,
        Live2,
        Record
    }
}
