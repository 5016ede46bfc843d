namespace ServerCheck
{
    public static class NVRUtil
    {
        // Debug log line; a caller sees it through a System.Diagnostics.Trace listener.
        public static void OutputDebugString(string message, string a, string b, int level)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("[L{0}] {1} ({2}, {3})", level, message, a, b));
        }
    }
}
