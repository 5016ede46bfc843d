/*
 * Reads single settings from MSInfo.ini in the application's base directory. Each call rescans the
 * whole file line by line with no caching, so edits to the file show up on the next read. Header
 * lines switch the current section, and section and key matching ignore case.
 */
using System;
using System.IO;

namespace MSLib.MSInfo
{
    public static class MSInfoManager
    {
        public const string CommonSession = "Common";

        private static readonly string IniFilePath = Path.Combine(AppContext.BaseDirectory, "MSInfo.ini");

        // The value of key in [section] of the INI file; "" when the file, section or key is absent.
        public static string IniReadValue(string section, string key)
        {
            if (!File.Exists(IniFilePath))
                return "";
            string current = "";
            foreach (string raw in File.ReadAllLines(IniFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    int eq = line.IndexOf('=');
                    // eq > 0 skips lines with no '=' or with an empty key. The first matching key
                    // in the section wins; for example, "Port = 80" gives "80".
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }
    }
}
