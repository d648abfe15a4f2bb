using System;
using System.IO;

namespace VelleLio
{
    /// <summary>
    /// Reads INI files in managed code, so no Windows API is needed.
    /// </summary>
    public static class IniFileUtils
    {
        /// <summary>
        /// The value of key in [section], "" when either is absent. Names are matched without regard
        /// to case, and a missing file throws.
        /// </summary>
        public static String ReadContentValue(String section, String key, String path)
        {
            String currentSection = null;
            foreach (String rawLine in File.ReadAllLines(path))
            {
                String line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int index = line.IndexOf('=');
                if (index > 0 && String.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(index + 1).Trim();
                }
            }
            return "";
        }
    }
}
