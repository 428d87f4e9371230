// Stand-in for the maker's device SDK utilities (Brimerel.Sysadex.Device.Sdk.Util): the logger the
// client writes to and the folder where the SDK keeps certificates.
namespace Brimerel.Sysadex.Device.Sdk.Util
{
    public interface ISimpleLogger
    {
        void Verbose(string message);
        void Info(string message);
        void Error(string message);
    }

    public class CertificateFilePathHelper
    {
        public static CertificateFilePathHelper Instance { get; private set; }

        public string RootFolder { get; private set; }

        public static void Initalize(string rootFolder)
        {
            Instance = new CertificateFilePathHelper { RootFolder = rootFolder };
        }
    }
}
