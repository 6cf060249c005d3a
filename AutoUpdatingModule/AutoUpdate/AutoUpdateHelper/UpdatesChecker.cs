/*
 * Downloads the update feed from config.ServerUrl into one shared XmlDocument and compares each
 * listed file's hash with config.UpdateFileList. LookUpForUpdates runs the work on a task in this
 * order. CheckLastVersion loads the document, ParseRemoteXml builds a path-keyed dictionary, and
 * CheckFiles returns the conflicting paths. The URLs are read from the same document after the
 * task ends. Every reader depends on LoadDocument having filled document, and _version is shared
 * instance state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Utils;
using System.Threading.Tasks;

namespace AutoUpdatingModule.AutoUpdate.AutoUpdateHelper
{
    public class UpdatesChecker : IAutoUpdater
    {
        private XmlDocument document;
        private string _version;
        private Config config = null;
        private bool bNeedRestart = true;
        private bool bDownload = false;


        public UpdatesChecker()
        {
            config = new Config();
            document = new XmlDocument();
        }

        public async Task<UpdateDescriptor> LookUpForUpdates()
        {
            // The version is cleared first, so a failed parse yields an empty version.
            _version = string.Empty;
            Dictionary<string, RemoteFile> remoteFiles = null;
            List<string> conflicts = await Task.Factory.StartNew(() =>
                                                                     {
                                                                         // CheckLastVersion only logs its own failures. After
                                                                         // a failed download the document is empty, so
                                                                         // ParseRemoteXml throws, the catch below returns an
                                                                         // empty list, and no conflicts are reported.
                                                                         CheckLastVersion();
                                                                         try
                                                                         {
                                                                             remoteFiles = ParseRemoteXml();
                                                                             _version = getVersion();
                                                                         }
                                                                         catch (Exception e)
                                                                         {
                                                                             Logger.Exception<UpdatesChecker>("Unable to parse xml", e, true);
                                                                             return new List<string>();
                                                                         }

                                                                         return CheckFiles(remoteFiles);
                                                                     });
            // The URL getters use ?. so an empty document gives null URLs instead of throwing.
            return new UpdateDescriptor(conflicts, getInstallerUrl(), getBootstrapperUrl(), _version);
        }

        /// <summary>
        /// Returns the feed version, or "" after logging when loading or reading the version fails.
        /// </summary>
        public string CheckLastVersion()
        {
            try
            {
                LoadDocument(config.ServerUrl);
                _version = getVersion();
                return _version;
            }
            catch (Exception e)
            {
                Logger.Exception<UpdatesChecker>("Unable to check last version", e, true);
                return "";
            }
        }

        /// <summary>
        /// A remote path is a conflict when no local entry has that exact path, or when none of its
        /// matching entries has the same hash. For example, remote "a.dll" with hash "ab12" against
        /// local ("a.dll", "cd34") is a conflict. Comparisons are ordinal and case-sensitive.
        /// </summary>
        public List<string> CheckFiles(Dictionary<string, RemoteFile> remoteFiles)
        {
            List<string> conflicts = new List<string>();
            foreach (var rf in remoteFiles)
            {
                LocalFile[] list = config.UpdateFileList.Where(x => rf.Key.Equals(x.Path)).ToArray();
                if (!list.Any())
                    conflicts.Add(rf.Key);
                else if (!list.Any(x => x.Hash.Equals(rf.Value.Hash)))
                    conflicts.Add(rf.Key);
            }

            return conflicts;
        }

        private int getSize()
        {
            // Sums the two size attributes, e.g. 1000 + 200 = 1200. A missing attribute throws
            // NullReferenceException, and a non-numeric value throws FormatException.
            int size = Convert.ToInt32(document.DocumentElement.Attributes["installerSize"].Value);
            size += Convert.ToInt32(document.DocumentElement.Attributes["boostrapperSize"].Value);
            return size;
        }

        private string getVersion()
        {
            // Unlike the URL getters, this throws when the document is empty or has no version
            // attribute.
            return document.DocumentElement.Attributes["version"].Value;
        }

        private string getInstallerUrl()
        {
            return document.DocumentElement?.Attributes["installerUrl"]?.Value;
        }

        private string getBootstrapperUrl()
        {
            return document.DocumentElement?.Attributes["bootstrapperUrl"]?.Value;
        }

        /// <summary>
        /// Network and HTTP error status failures from GetResponse propagate to the caller. XML
        /// parse errors are logged and swallowed, leaving the document emptied.
        /// </summary>
        private void LoadDocument(string url)
        {
            // A failed load must not leave the previous check's feed behind.
            document.RemoveAll();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Get the response.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), new UTF8Encoding(false)))
            {
                try
                {
                    // A null resolver stops the load from fetching external DTDs or entities.
                    document.XmlResolver = null;
                    document.Load(sr);
                }
                catch (Exception e)
                {
                    Logger.Exception<UpdatesChecker>("Unable to load xml doc", e, true);
                }

            }
        }

        /// <summary>
        /// Each child of the root becomes one entry keyed by its path. A duplicate path makes
        /// Dictionary.Add throw ArgumentException. A child without attributes, such as a comment or
        /// text node, has null Attributes and throws here.
        /// </summary>
        public Dictionary<string, RemoteFile> ParseRemoteXml()
        {
            Dictionary<string, RemoteFile> list = new Dictionary<string, RemoteFile>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                var pathAttribute = node.Attributes["path"];
                list.Add(pathAttribute.Value, new RemoteFile(node));
            }

            return list;
        }
    }
}
