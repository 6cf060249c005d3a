/*
 * Pairs a relative file path with its hash and serialises both as XML attributes. The
 * parameterless constructor lets XmlSerializer create instances, and both fields start as empty
 * strings.
 */
using System.Xml.Serialization;

namespace AutoUpdatingModule.AutoUpdate.AutoUpdateHelper
{
    public class LocalFile
    {
        private string path = "";

        [XmlAttribute("path")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        private string hash = "";

        [XmlAttribute("hash")]
        public string Hash
        {
            get { return hash; }
            set { hash = value; }
        }

        public LocalFile(string path, string hash)
        {
            this.path = path;
            this.hash = hash;
        }

        public LocalFile()
        {
        }
    }
}
