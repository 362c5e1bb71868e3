using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DaldeRex
{
    /// <summary>
    /// Reads and writes a plain INI file ([section], key=value) in managed code, as the Windows
    /// profile calls do: section and key names match whatever their case, a read gives the default
    /// when the file, section or key is missing, and a write keeps the rest of the file.
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public string IniReadValue(string Section, string Key, string Default)
        {
            if (!File.Exists(path))
                return Default;
            string section = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string name = SectionName(line);
                if (name != null)
                {
                    section = name;
                }
                else if (Same(section, Section) && Same(KeyName(line), Key))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return Default;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            string section = null;
            // Index after the last non-blank line of the section, where a new key goes.
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string name = SectionName(lines[i]);
                if (name != null)
                {
                    section = name;
                    if (Same(section, Section) && sectionEnd < 0)
                        sectionEnd = i + 1;
                }
                else if (Same(section, Section))
                {
                    if (Same(KeyName(lines[i]), Key))
                    {
                        lines[i] = Key + "=" + Value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                    if (lines[i].Trim().Length > 0)
                        sectionEnd = i + 1;
                }
            }
            if (sectionEnd < 0)
            {
                lines.Add("[" + Section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, Key + "=" + Value);
            File.WriteAllLines(path, lines);
        }

        private static string SectionName(string line)
        {
            string text = line.Trim();
            return text.StartsWith("[") && text.EndsWith("]") ? text.Substring(1, text.Length - 2).Trim() : null;
        }

        private static string KeyName(string line)
        {
            int equals = line.IndexOf('=');
            return equals > 0 ? line.Substring(0, equals).Trim() : null;
        }

        private static bool Same(string name, string wanted)
        {
            return name != null && string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase);
        }
    }
}
