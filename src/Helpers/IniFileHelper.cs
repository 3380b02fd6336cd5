/*
 * Each read and each write loads the whole file into a list of lines, finds the section header,
 * then finds the key line within that section. A write edits the list and saves every line back,
 * creating the folder first. A missing file reads as empty. Lines that are neither headers nor
 * key=value pairs are kept as they are.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TordaVan.Helpers
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers of one INI file. Section and
    /// key names compare case-insensitively; a null section is the default section.
    /// </summary>
    public class IniFileHelper
    {
        private readonly string path;
        /// <summary>
        /// Used whenever a call passes no section.
        /// </summary>
        private readonly string defaultSection;

        public IniFileHelper(string path, string defaultSection)
        {
            this.path = path;
            this.defaultSection = defaultSection;
        }

        public string ReadString(string key, string defaultValue, string section = null)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, FindSection(lines, section ?? defaultSection), key);
            // The value is everything after the first '=', trimmed; for the line "Mode = a=b" the
            // result is "a=b".
            return index < 0 ? defaultValue : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public void WriteString(string key, string value, string section = null)
        {
            List<string> lines = ReadLines();
            int sectionIndex = FindSection(lines, section ?? defaultSection);
            if (sectionIndex < 0)
            {
                // A missing section is appended at the end of the file, with the new key as its
                // only line.
                lines.Add("[" + (section ?? defaultSection) + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int index = FindKey(lines, sectionIndex, key);
                if (index >= 0)
                {
                    lines[index] = key + "=" + value;
                }
                else
                {
                    // Scans forward to the next header or to the end of file, so the new key goes
                    // last in its own section, for example just before a following [Other] line.
                    int end = sectionIndex + 1;
                    while (end < lines.Count && !IsSectionHeader(lines[end]))
                    {
                        end++;
                    }
                    lines.Insert(end, key + "=" + value);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        }

        private static bool IsSectionHeader(string line)
        {
            string trimmed = line.Trim();
            // Only the trimmed line's first and last characters are checked, so "  [Audio]  "
            // counts as a header.
            return trimmed.StartsWith("[") && trimmed.EndsWith("]");
        }

        /// <summary>Index of the section's header line, or -1.</summary>
        private static int FindSection(List<string> lines, string section)
        {
            // Brackets and spaces are stripped from the header before the comparison, so "[ audio
            // ]" matches the section "Audio". The first matching header wins.
            return lines.FindIndex(line => IsSectionHeader(line)
                && string.Equals(line.Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Index of the key's line inside the section starting at sectionIndex, or -1.</summary>
        private static int FindKey(List<string> lines, int sectionIndex, string key)
        {
            // Without a section there can be no key.
            if (sectionIndex < 0)
            {
                return -1;
            }
            for (int i = sectionIndex + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
            {
                int equals = lines[i].IndexOf('=');
                // The check equals > 0 skips lines that start with '=', which have no key. The
                // first matching key within the section wins.
                if (equals > 0 && string.Equals(lines[i].Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
