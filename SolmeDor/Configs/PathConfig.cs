/*
 * Computes per-user folders under the roaming application data directory and creates each one on
 * demand before returning its path.
 */
using System;
using System.IO;

namespace SolmeDor.Configs
{
    public class PathConfig
    {
        private static string _appDataDirectory;

        /// <summary>
        /// Creates the base directory on each read if it is missing, so callers get an existing
        /// folder unless creation throws.
        /// </summary>
        public static String ApplicationDataDirectory
        {
            get
            {
                if (!Directory.Exists(_appDataDirectory))
                {
                    Directory.CreateDirectory(_appDataDirectory);
                }

                return _appDataDirectory;
            }
        }
        public static String AttachmentsTempDirectory { get; set; }
        public static String ApplicationPath { get; set; }
        public static String StorageDirectory { get; set; }



        static PathConfig()
        {
            ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
            _appDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElveRen");
            AttachmentsTempDirectory = Path.Combine(_appDataDirectory, "Attachments");
            StorageDirectory = Path.Combine(_appDataDirectory, "Data");
        }

        public static string GetStorageFolderForUser(String domain, String id)
        {
            // Folders nest as Data, then the absolute domain hash, then the id, giving a path
            // shaped like ElveRen\Data\<hash>\<id>. Math.Abs throws OverflowException if the hash
            // is int.MinValue.
            var storage = getStorageForUser(StorageDirectory, Math.Abs(domain.GetHashCode()).ToString());
            var storageFolder = getStorageForUser(storage, id);
            // Creates the Preferences subfolder as a side effect; its path is discarded and the
            // user folder itself is returned.
            getStorageForUser(storageFolder, "Preferences");
            return storageFolder;
        }

        private static string getStorageForUser(String from, String id)
        {
            var storage = Path.Combine(from, id);
            if (!Directory.Exists(storage))
            {
                Directory.CreateDirectory(storage);
            }
            return storage;
        }

        public static string GetAttachmentFolderForUser(String id)
        {
            return getStorageForUser(AttachmentsTempDirectory, id);
        }

        
    }
}
