/*
 * Read-only path and hash pair taken from one node of the update feed.
 */
using System.Xml;

namespace AutoUpdatingModule.AutoUpdate.AutoUpdateHelper
{
    public class RemoteFile
    {
        private string path = "";


        public string Path
        {
            get { return path; }
        }

        private string hash = "";

        public string Hash
        {
            get { return hash; }
        }

        /// <summary>
        /// A missing "path" or "hash" attribute makes the indexer return null, so .Value throws
        /// here.
        /// </summary>
        public RemoteFile(XmlNode node)
        {
            path = node.Attributes["path"].Value;
            hash = node.Attributes["hash"].Value;
        }
    }
}
