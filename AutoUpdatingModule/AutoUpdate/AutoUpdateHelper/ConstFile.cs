/*
 * Holds the feed key names, file names and temp-folder paths used by the update code. The paths
 * hang off PathConfig.ApplicationDataDirectory. The "boostrapperSize" spelling matches the literal
 * that UpdatesChecker.getSize reads.
 */
using System.IO;
using SolmeDor.Configs;

namespace AutoUpdatingModule.AutoUpdate.AutoUpdateHelper
{
    public class ConstFile
    {

        public const string INSTALLERVERSIONKEY = "version";
        public const string INSTALLERFILENAME = "ElveRen-Setup.exe";
        public const string BOOTSTRAPPERFILENAME = "UpdateBootstrapper.exe";
        public const string CONFIGFILEKEY = "config_";
        public const string INSTALLERSIZEKEY = "installerSize";
        public const string BOOTSTRAPPERSIZEKEY = "boostrapperSize";
        public const string INSTALLERURLKEY = "installerUrl";
        public const string BOOTSTRAPPERURLKEY = "bootstrapperUrl";
        public const string PATHKEY = "path";
        public const string REMOTEFILEKEY = "RemoteFile";
        public const string HASHKEY = "hash";

        public static readonly string TEMPFOLDERNAME = Path.Combine(PathConfig.ApplicationDataDirectory, "temp");
        public static readonly string INSTALLERPATH = Path.Combine(TEMPFOLDERNAME, INSTALLERFILENAME);
        /// <summary>
        /// Static fields initialise in textual order, so INSTALLERPATH must stay declared above
        /// this line. The path is wrapped in quotes so spaces in the application data directory
        /// keep it one argument.
        /// </summary>
        public static string BOOTSTRAPPERARGUMENTS = "/addin ElveRen /installer \"" + INSTALLERPATH + "\"";
        public static readonly string BOOTSTRAPPERPATH = Path.Combine(TEMPFOLDERNAME, BOOTSTRAPPERFILENAME);
        public static string InfoFileName = "elverenfiles.xml";
    }
}
