// Stand-in for DHI.SetupEditorEx.Data: reads setup (pfs) text files into sections and keywords.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DHI.SetupEditorEx.Data
{
    /// <summary>
    /// A setup file: "[Name]" opens a section, "EndSect" closes it, "Key = value" is a keyword whose
    /// value holds parameters split by commas, "//" starts a comment. Handles are positions in the
    /// list of sections read, plus one, so IntPtr.Zero stands for a missing section.
    /// </summary>
    public class DhiSePfsGlobalBase
    {
        private class PfsSection
        {
            public string Name;
            public List<int> Sections = new List<int>();
            public List<KeyValuePair<string, List<string>>> Keywords = new List<KeyValuePair<string, List<string>>>();
        }

        private List<PfsSection> _sections = new List<PfsSection>();

        public string TargetName { get; set; }

        public string FileName { get; set; }

        public void Load(string path)
        {
            FileName = path;
            _sections = new List<PfsSection> { new PfsSection() };
            Stack<PfsSection> open = new Stack<PfsSection>();
            open.Push(_sections[0]);
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = _split(raw, false)[0];
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    _sections.Add(new PfsSection { Name = line.Substring(1, line.Length - 2).Trim() });
                    open.Peek().Sections.Add(_sections.Count);
                    open.Push(_sections[_sections.Count - 1]);
                }
                else if (line == "EndSect" && open.Count > 1)
                {
                    open.Pop();
                }
                else if (line.Contains("="))
                {
                    int equal = line.IndexOf('=');
                    open.Peek().Keywords.Add(new KeyValuePair<string, List<string>>(line.Substring(0, equal).Trim(), _split(line.Substring(equal + 1), true)));
                }
            }
            ReadData(PfsGetSection(new IntPtr(1), TargetName, 1));
        }

        protected virtual void ReadData(IntPtr pfsHandle)
        {
        }

        /// <summary>
        /// Nothing saves a setup file, so the base writes nothing.
        /// </summary>
        protected virtual void WriteData(IntPtr pfsHandle)
        {
        }

        /// <summary>
        /// The n-th (1-based) subsection of that name, or IntPtr.Zero.
        /// </summary>
        protected IntPtr PfsGetSection(IntPtr handle, string name, int n)
        {
            PfsSection section = _section(handle);
            if (section == null)
                return IntPtr.Zero;
            List<int> found = section.Sections.Where(e => _sections[e - 1].Name == name).ToList();
            return found.Count >= n ? new IntPtr(found[n - 1]) : IntPtr.Zero;
        }

        /// <summary>
        /// Parameter p of the n-th keyword, without its bars; a relative name is taken from the setup
        /// file's folder.
        /// </summary>
        protected string PfsReadFilename(IntPtr handle, string key, int n, int p, string defaultValue)
        {
            string value = _parameter(handle, key, n, p);
            if (value == null)
                return defaultValue;
            value = value.Trim('|');
            if (value == string.Empty || Path.IsPathRooted(value))
                return value;
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), value));
        }

        /// <summary>
        /// Parameter p of the n-th keyword, without its quotes, converted with the invariant culture.
        /// </summary>
        protected T PfsReadParam<T>(IntPtr handle, string key, int n, int p, T defaultValue)
        {
            string value = _parameter(handle, key, n, p);
            if (value == null)
                return defaultValue;
            return (T)Convert.ChangeType(value.Trim('\''), typeof(T), CultureInfo.InvariantCulture);
        }

        private PfsSection _section(IntPtr handle)
        {
            int index = handle.ToInt32();
            return index > 0 && index <= _sections.Count ? _sections[index - 1] : null;
        }

        private string _parameter(IntPtr handle, string key, int n, int p)
        {
            PfsSection section = _section(handle);
            if (section == null)
                return null;
            List<List<string>> found = section.Keywords.Where(e => e.Key == key).Select(e => e.Value).ToList();
            if (found.Count < n || found[n - 1].Count < p)
                return null;
            return found[n - 1][p - 1];
        }

        /// <summary>
        /// Cuts the text at a comment and, when asked, splits it at commas; neither inside '...' or
        /// |...|.
        /// </summary>
        private static List<string> _split(string text, bool atCommas)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '|')
                {
                    quote = c;
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    break;
                }
                else if (c == ',' && atCommas)
                {
                    parts.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString().Trim());
            return parts;
        }
    }
}
