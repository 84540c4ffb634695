using System;
using System.Collections.Generic;
using System.IO;

namespace AsInstCommomLibrary
{
    /// <summary>
    /// Reads an INI file with Windows' rules: section and key names are case-insensitive, the
    /// first "key=value" of a section counts, and a missing value reads as "".
    /// </summary>
    public class INIReadHandle
    {
        private string[] Lines = new string[0];

        public INIReadHandle()
        {
        }

        /// <summary>
        /// Loads the file; false when it does not exist.
        /// </summary>
        public bool SetReadInIPath(string path)
        {
            if (!File.Exists(path))
            {
                CommonFunc.ShowLogMsg("INIReadHandle", "SetReadInIPath", "INI not found : " + path, false, "");
                return false;
            }
            Lines = File.ReadAllLines(path);
            return true;
        }

        public string IniReadValue(string section, string key)
        {
            int index = INIHandle.FindKey(Lines, section, key, out _);
            return index < 0 ? "" : INIHandle.ValueOf(Lines[index]);
        }
    }

    /// <summary>
    /// Writes values into an INI file, creating its folder, the file, the section or the key as
    /// needed.
    /// </summary>
    public class INIWriteHandle
    {
        private readonly string FileName;

        public INIWriteHandle(string path)
        {
            FileName = path;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = File.Exists(FileName) ? new List<string>(File.ReadAllLines(FileName)) : new List<string>();
            int index = INIHandle.FindKey(lines.ToArray(), section, key, out int end);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else if (end >= 0)
            {
                lines.Insert(end, key + "=" + value);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            if (Path.GetDirectoryName(FileName) != "")
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllLines(FileName, lines);
        }
    }

    internal static class INIHandle
    {
        /// <summary>
        /// Returns the line of the key in the section, or -1. end is the line after the section's
        /// last value line (where a new key goes), or -1 when the section is missing.
        /// </summary>
        internal static int FindKey(string[] lines, string section, string key, out int end)
        {
            bool inSection = false;
            end = -1;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                        return -1;
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        end = i + 1;
                    continue;
                }
                if (!inSection || line.Length == 0 || line.StartsWith(";"))
                    continue;
                end = i + 1;
                int equal = line.IndexOf('=');
                if (equal > 0 && string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        internal static string ValueOf(string line)
        {
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }
    }
}
