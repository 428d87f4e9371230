// Stand-in for the maker's common API-client library (Brimerel.ICSCommon.ApiClient): the cloud
// environments, the link helper set at start-up and the registration certificate.
namespace Brimerel.ICSCommon.ApiClient
{
    public enum SysadexEnvironmentType
    {
        Local,
        Dev,
        Alpha,
        QA,
        Prod,
        Preview,
        Staging,
        Beta,
        EuProd,
        EuStaging,
        CnProd,
        CnStaging
    }

    /// <summary>
    /// Remembers the environment whose links the agent shows.
    /// </summary>
    public class AdaptLinkHelper
    {
        public static AdaptLinkHelper Instance { get; private set; }

        public SysadexEnvironmentType Environment { get; private set; }

        public static void InitializeInstance(SysadexEnvironmentType environment)
        {
            Instance = new AdaptLinkHelper { Environment = environment };
        }
    }

    /// <summary>
    /// A registration certificate: the Base64 body of its pem and the hex SHA-256 of that body.
    /// </summary>
    public class BearerTokenAuthCert
    {
        public BearerTokenAuthCert(string pem, string sha)
        {
            Pem = pem;
            Sha = sha;
        }

        public string Pem { get; }
        public string Sha { get; }
    }
}
