using System;
using System.Collections.Generic;
using System.IO;
using AutoUpdatingModule.AutoUpdate.AutoUpdateHelper;
using SolmeDor.Configs;

namespace AutoUpdatingModule.AutoUpdate
{
    public class Config
    {
        /// <summary>
        /// The feed file under the UpdateUrl setting, or under the updating center when the
        /// setting is empty.
        /// </summary>
        public string ServerUrl
        {
            get
            {
                string url = ElveRen.Properties.Settings.Default.UpdateUrl;
                if (string.IsNullOrEmpty(url))
                    url = MiroRenCRMAddInConfig.UpdatingCenterUrl;
                return url.TrimEnd('/') + "/" + ConstFile.InfoFileName;
            }
        }

        /// <summary>
        /// The files of the add-in's folder with their hashes, read once per Config. CodeBase
        /// gives that folder even when the host runs a shadow copy of the assembly.
        /// </summary>
        public IEnumerable<LocalFile> UpdateFileList { get; } =
            FilesInfoUtility.GetLocalFilesInfo(Path.GetDirectoryName(new Uri(typeof(Config).Assembly.CodeBase).LocalPath));
    }
}
