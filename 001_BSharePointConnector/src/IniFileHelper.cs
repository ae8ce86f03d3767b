/*
 * ReadValue scans the file top to bottom, tracking which section each line falls under, and
 * returns the first matching key's trimmed value. WriteValue reads the whole file, replaces the
 * key's line inside its section's block or inserts a new line at the end of that block, and then
 * writes every line back. A section that is missing is appended at the end of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SharepointConnecter
{
    // Reads and writes the key=value lines of an ini file's [sections]; names are matched without regard to case.
    public static class IniFileHelper
    {
        public static string ReadValue(string section, string key, string path, string defaultValue)
        {
            if (!System.IO.File.Exists(path))
                return defaultValue;
            string current = null;
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                // Only a header changes the current section. Lines before any header have a null
                // section, which Same never matches.
                current = SectionOf(line) ?? current;
                if (Same(current, section) && Same(KeyOf(line), key))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return defaultValue;
        }

        public static void WriteValue(string section, string key, string path, string value)
        {
            List<string> lines = System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path).ToList() : new List<string>();
            int start = lines.FindIndex(l => Same(SectionOf(l), section));
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                start = lines.Count - 1;
            }
            int end = start + 1;
            // The block runs from the header to the next header or the end of the file. For lines
            // "[A]", "k=1", "[B]" with start 0, end becomes 2.
            while (end < lines.Count && SectionOf(lines[end]) == null)
                end++;
            int at = lines.FindIndex(start + 1, end - start - 1, l => Same(KeyOf(l), key));
            if (at < 0)
                lines.Insert(end, key + "=" + value);
            else
                lines[at] = key + "=" + value;
            System.IO.File.WriteAllLines(path, lines);
        }

        private static string SectionOf(string line)
        {
            line = line.Trim();
            return line.StartsWith("[") && line.EndsWith("]") ? line.Substring(1, line.Length - 2).Trim() : null;
        }

        private static string KeyOf(string line)
        {
            int at = line.IndexOf('=');
            // A line starting with '=' gives at 0 and so has no key.
            return at > 0 && SectionOf(line) == null ? line.Substring(0, at).Trim() : null;
        }

        private static bool Same(string a, string b) => a != null && a.Equals(b, StringComparison.OrdinalIgnoreCase);
    }
}
