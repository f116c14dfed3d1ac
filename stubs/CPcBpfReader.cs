// Stand-in for the blog post file reader (LegacyManagedLib.CPcBpfReader). The post file is plain
// text, described in README.md: "URI: " and "Title: " lines, then an "[Html]" and a "[Text]"
// section, each holding the lines of that body up to the next section.
using System;
using System.Collections.Generic;
using System.IO;

namespace LegacyManagedLib
{
    public class CPcBpfReader
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

        /// <summary>
        /// Reads the post file; throws when it is missing.
        /// </summary>
        public void Open(string path)
        {
            _fields.Clear();
            string section = null;
            List<string> body = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line == "[Html]" || line == "[Text]")
                {
                    if (section != null)
                        _fields[section] = String.Join("\n", body);
                    section = line;
                    body.Clear();
                }
                else if (section != null)
                    body.Add(line);
                else if (line.StartsWith("URI: ") || line.StartsWith("Title: "))
                    _fields[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 2);
            }
            if (section != null)
                _fields[section] = String.Join("\n", body);
        }

        public void GetPostURI(ref string uri)
        {
            uri = Field("URI");
        }

        public void GetPostTitle(ref string title)
        {
            title = Field("Title");
        }

        public void GetBodyHtml(ref string html)
        {
            html = Field("[Html]");
        }

        public void GetBodyText(ref string text)
        {
            text = Field("[Text]");
        }

        /// <summary>
        /// What the file leaves out reads as an empty string.
        /// </summary>
        private string Field(string name)
        {
            string value;
            return _fields.TryGetValue(name, out value) ? value : "";
        }
    }
}
