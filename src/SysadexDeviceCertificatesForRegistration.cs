/*
 * Picks a hard-coded certificate string and hexadecimal hash for a given SysadexEnvironmentType
 * and wraps them in a BearerTokenAuthCert. The class holds no state: its one static method is a
 * switch that groups environments by stacked case labels, so several environments can share one
 * pair. Callers pass the environment and get a new object back on every call. An environment
 * without a matching label gets no fallback; it ends in a NotImplementedException that carries the
 * environment in its message.
 */
namespace Brimerel.Agent.DeviceConnect
{
    using System;
    using Brimerel.ICSCommon.ApiClient;
    using Brimerel.Sysadex.Device.Sdk.Model;
    /// <summary>
    /// https://docs.aws.amazon.com/iot/latest/developerguide/x509-client-certs.html
    /// </summary>
    internal class SysadexDeviceCertificatesForRegistration
    {
        /// <summary>
        ///  Create SysadexDevice certificates according to the SYSADEX's environment
        /// </summary>
        /// <param name="env">
        ///  The SYSADEX's environment
        /// </param>
        /// <returns>
        ///  SysadexDevice certificates
        /// </returns>
        public static BearerTokenAuthCert GetCertForSysadexEnvironment(SysadexEnvironmentType env)
        {
            // Each environment maps to exactly one certificate; adding a value to
            // SysadexEnvironmentType without adding a case here makes registration throw at runtime
            // rather than fail to compile.
            switch (env)
            {
                // Note: Dev and Beta env currently has the same certificate
                case SysadexEnvironmentType.Dev:
                // Beta reaches the same return as Dev by case fall-through: labels stacked with no
                // statements between them all share the next section.
                case SysadexEnvironmentType.Beta:
                // EuProd is a third label on this section, so Dev, Beta and EuProd all receive
                // identical values, and editing this pair changes what all three environments get.
                case SysadexEnvironmentType.EuProd: // eu prod/video 20220223
                    // Every call constructs a new BearerTokenAuthCert, so two calls with the same
                    // environment give separate instances built from equal arguments. The first
                    // argument is certificate text in base64 with no PEM header or footer lines,
                    // and the second is a 64-character hexadecimal string.
                    return new BearerTokenAuthCert(
                        /* pem */
                        @"MIIDWTCCAkGgAwIBAgIUfIomRD/+1tNSB85k302Uj+IIVU8wDQYJKoZIhvcNAQELBQAwTTFLMEkGA1UECwxCQW1hem9uIFdlYiBTZXJ2aWNlcyBPPUFtYXpvbi5jb20gSW5jLiBMPVNlYXR0bGUgU1Q9V2FzaGluZ3RvbiBDPVVTMB4XDTE3MDMxNzEwMDc0M1oXDTQ5MTIzMTIzNTk1OVowHjEcMBoGA1UEAwwTQVdTIElvVCBDZXJ0aWZpY2F0ZTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAK22sRFsFRGWf7aSRb1OBbJK9cGcp75UdqkPPnDij0PW3SwBgmgjpWXw0WpPG/SzD2pxQFrsz1Gk2BNcDi5GNp/yHe1b1XNV0oTd6NZaPd6cHpSI/5DhNDSIzFo9rCGAm0xJYCSlddx6OXWYn8hrMEqfq5M3q6wTY3iehArGsz/ZId2mcHntPq1ed2rMPIOucRWHqCvLnUgVjfmpIxSNl0O7SPRf7I5loSpS2e2YASgEwtqrJMHjh8ekpYujnV+QZGN/apso36UW1Qg5zbl9Ye0NCBcNHq25TECs/qMIY8h5bXRfzk064IKpN+hkcBO6l9DYMXxfWsENNVhcd68PSnECAwEAAaNgMF4wHwYDVR0jBBgwFoAUuZUTUhro0B0fl+T6aUUqwl1MTtswHQYDVR0OBBYEFPCCactGX7oYw8FljjeA1slO/+UoMAwGA1UdEwEB/wQCMAAwDgYDVR0PAQH/BAQDAgeAMA0GCSqGSIb3DQEBCwUAA4IBAQBgyhNAfdgfRhjEf9BwURWNiP+jzkGldxPvkDgdU7HYHp4ZxLXMcF+Y0xHit/5Jm1KS8Ahc3I/aZ19cSi4/OmDaL/+mO+FDMxZy8xpCDIgEMTJ91O7vrh1bLZsb9J/IljQ6knnA1Qofi2nKaexVYszyhv64MFOGItUK0sb8VCkcRmEnlgQmrTcFqZZ3MDepjcUEQyO57KUm7WUkTpvo0sPy3/ueK04RB18Jq4g/ZHoM/EHq6kBORNEJu7BeBGvBd6xVmAKPpImWOPzUC28RLFCDO7mJe3+qWcB+fAgzL4H9G1BfJiCZrfRGc4RqL48InRwAey1w0k7YlzcCt42R+ob5",

                       /* sha */
                        "af8f13d04ceb2bd18068842b90afdeca4210254b3bfdb04b7cce3e9fcefbc3fa");

                // Staging opens a second group that shares one certificate and hash pair.
                case SysadexEnvironmentType.Staging:
                // To give EuStaging its own values, move this label into a new section with its
                // own return, because C# does not allow control to fall out of a non-empty case
                // section.
                case SysadexEnvironmentType.EuStaging:
                    // This pair is separate from the Dev/Beta/EuProd pair, so changing it affects
                    // only Staging and EuStaging.
                    return new BearerTokenAuthCert(
                        /* pem */
                        @"MIIDWjCCAkKgAwIBAgIVAL0vL5MbFuesLc8ycQg1mkPGg4UKMA0GCSqGSIb3DQEBCwUAME0xSzBJBgNVBAsMQkFtYXpvbiBXZWIgU2VydmljZXMgTz1BbWF6b24uY29tIEluYy4gTD1TZWF0dGxlIFNUPVdhc2hpbmd0b24gQz1VUzAeFw0xNzAzMTcwOTU5MDFaFw00OTEyMzEyMzU5NTlaMB4xHDAaBgNVBAMME0FXUyBJb1QgQ2VydGlmaWNhdGUwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDNHzzoh2e9OyZ1/TZQXae/ORsRPgzauSSA8LgzEcA//2TUFs+jOV0kVR6JOeiZWcdZN6UP0W5s56jY4rxL/nfm3FiYyu7qNAmYx8F9FPZMS2C/zIDns+1wfdHxTkpXOnf8R8iRhOJcBA7lvXHriaQo4heA4nG3vFpcpBYrvzWnYADyOeJCEpofNud+q4w53vu66TVQ6Z0zeBviqJTLpKVcMCOFR8qfF6Tyrs3agmCzx90+C4LSPWMnO0M1YGiY9TPWW7f1z/vvMHV18Ggotw7x3z/nx4Xq8mT4dgIknlMtGvQ7TuLkW5p9qhQTmImTTGAO3LJ9CLeIChwPjbq1YLFDAgMBAAGjYDBeMB8GA1UdIwQYMBaAFBJHFEGjSJSiHi5A2LvNvBbKmK3BMB0GA1UdDgQWBBQNuk5V45MgZv0JOmEOZ8iT37OjFzAMBgNVHRMBAf8EAjAAMA4GA1UdDwEB/wQEAwIHgDANBgkqhkiG9w0BAQsFAAOCAQEAry/5Dqx4bDMQKSx4834SYibOAK3oUMUnroE78Yxkf39RfoGk5TDKwOhld1jUs1FnZZizuhhwAr7nhg4UMfO2Us4x/at//xzAMwq+NeG+k29YC2Ly51J0I5Ica3d2WY39+WeiLlHtsmhhhs/2IBJRjfk/ctHy3palo9Lt5SGjJc93oo0TF8upbhmRZi37bt7wBzHfg5tmQ7JVTLykOLxIrHlGG9FYM8bWAJ4wsTLqZxPDKY9j8rb3eJdpFGqjUoMzzCsOCblNxcwue4RsQjzd815ERQ9jKqJGfm801evMg/mWuAIr+7wx3Xz8M7tk+1NM4lZrIrKjf8H8Q1sUCj+p3Q==",

                        /* sha */
                        "a43a1f3ba1c5fc38883ff7211acb532e5bdfbe8b8fa425494ff651c8bfb64038");

                // CnProd is the only label on this section, so its values belong to that
                // environment alone.
                case SysadexEnvironmentType.CnProd:
                    // This call has the same argument shape as the other branches: certificate
                    // text first, then a 64-character hexadecimal string.
                    return new BearerTokenAuthCert(
                        /* pem */
                        @"MIIDWTCCAkGgAwIBAgIUN1qNLSq0yyKv/qUqY3Mp1pDTBewwDQYJKoZIhvcNAQELBQAwTTFLMEkGA1UECwxCQW1hem9uIFdlYiBTZXJ2aWNlcyBPPUFtYXpvbi5jb20gSW5jLiBMPVNlYXR0bGUgU1Q9V2FzaGluZ3RvbiBDPVVTMB4XDTE4MTAyOTA0NTMxM1oXDTQ5MTIzMTIzNTk1OVowHjEcMBoGA1UEAwwTQVdTIElvVCBDZXJ0aWZpY2F0ZTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAMcTZ7FIxn2fIKnekcY93RKYEcHZrjGjnghQnhu8oOQnsWhghwriZ4ERpbl8sGDh9VAPfqHuColj+vp8jJNMRtOXFVe09+xtyIxZCqahGnOy8THxYf+6DC5Lcq7P5BCh9JZUzInNPtLTCIqsVa06Ym3u6KRkHlrMFq4OZJTwbSMB8iqDZAOE/efPruhl5owBkZyqC3ERxbaiRaftVmkbat5MgvZc7HJZgNX1bCDDw+Hr/2XNGZoSjMTcFiD91rwOAMmbGztBbwa8Bhxgh7E1HNPNrZ4kdm4XWY+qSKQEcTQYcqv9FO61tSeBXi2sORJnNRnbrQ6uJY/BuSv9bxeogCcCAwEAAaNgMF4wHwYDVR0jBBgwFoAU1BwatxRPv4lK1D0SiB/OyPi7l0EwHQYDVR0OBBYEFA/xmBVHIAz3b6MonkOGEan3ALLlMAwGA1UdEwEB/wQCMAAwDgYDVR0PAQH/BAQDAgeAMA0GCSqGSIb3DQEBCwUAA4IBAQBQUseA5bfE2ozHdTk9HHOVjvBp8UsOFFcG/NrPHMEf9qzxC4qh710DQt77sA9tyVEiDTHbc85+WCye4m5yKTPLOutrAan10Uv+93yN8EJkcaVoOCI9hpuzz7o8cz3hwLjk7VjtlepU5lqGPdbZE2tjiZeUOk4XEEdWqKcBVtrC/V6GWjVioUzLXnlcfRa282FIURBClN2pr+N2Tvc+v/T2TTjPQYeHbtHF/jETYEW1Lhq0IiUMZto+P3wgl3FLFIdh0O5MGx7piAbh2Ict5f8Flwfl2LX+xaUAiSIU1LxnTG4wEY7qTCZM+NzXpQat6d1FGgH+LllvYs4bBkyqGOdZ",

                        /* sha */
                        "6567c1bfd179781513d15fba264b4eeeda23e65d357a563b2710e475934a92f5");

                // CnStaging also stands alone, so none of the other environments share its pair.
                case SysadexEnvironmentType.CnStaging:
                    // A new instance is built here on each call, as in every other branch.
                    return new BearerTokenAuthCert(
                        /* pem */
                        @"MIIDWjCCAkKgAwIBAgIVALCzKAlTWfrcQEdvOs8u9LhCu9UlMA0GCSqGSIb3DQEBCwUAME0xSzBJBgNVBAsMQkFtYXpvbiBXZWIgU2VydmljZXMgTz1BbWF6b24uY29tIEluYy4gTD1TZWF0dGxlIFNUPVdhc2hpbmd0b24gQz1VUzAeFw0xODEwMzEwNTUzMTRaFw00OTEyMzEyMzU5NTlaMB4xHDAaBgNVBAMME0FXUyBJb1QgQ2VydGlmaWNhdGUwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQC/4SWAmW1ybFnMKhHgm/F4p+XgxbVIgP0utN0iM+bf2J8fghVu0kYP/Btt4NULlaR/VHznf6u7c1nOCz/BevdW5HmDW7UkkV177vvmhqKg4u+wZCx5LFf31SENXIjNYTSCStXp52RJDdS/di72Pj50fRGeiByzHXXUUEMviFIN6u60qgDhd5lwib5yzuadhv2GJPKoLBHX/9KCTpPSLZ/C/+TQZTzVnHzHu1X5FWHnjmEy2cGCJZrmbzZh7Hwdz7wduzpWBCC4PgTm/btPZ92tGNgOuMA/mo2MAkdu5PwTXMl84XNjkTg5V5XHDrK0mBjh3AbLHUELeVaKe/sri329AgMBAAGjYDBeMB8GA1UdIwQYMBaAFFkbDlfT63KrmbF49o7EL/DCQeSTMB0GA1UdDgQWBBSuyOadGVEVjr0+Iodg1DRH4NY/uDAMBgNVHRMBAf8EAjAAMA4GA1UdDwEB/wQEAwIHgDANBgkqhkiG9w0BAQsFAAOCAQEAUpcBZuU3H2bYyOYnPhq7bSIs3uEzSFGIaZYFU2Gdlx7YMz7C4praQpMpsWSeQltcAZExd5hLRhW7+aI+bP9Z2EocOa8TdYExN2Lnv8N3cdluXBmLmB+EqkjUkSN8Crgd3vI2QElxuS03bGC4AM/gNeMinw+ZdkhP/3P3zmDCHL28VMNH2t/QITW8qAdmo4PFQCij0CDg0qPxZzbwoyv6kot+s+3t6cPYRyiE/xkrvR7wzkKek+7cDBz3ddjrRWCaCs1m1lH5pn0JOZP+pT4cUcRG3o7o4FmYTTQu2JU/SET1JIjW+JOR2fXvkzKFVs7h9LLsPoVE0thyaPgZSuX7mw==",

                        /* sha */
                        "70a474ef29b9de7d7b19ff97a297b18b1dd23382d1ddcb13678599f529f08919");



                // This section is reached by any value without a label, including an integer cast
                // to SysadexEnvironmentType that matches no named member.
                default:
                    // The interpolated message shows the member name for a named value, or the
                    // number for an unnamed one; for example, (SysadexEnvironmentType)42 gives
                    // "ENV not implemented: 42". The exception goes to the caller unhandled.
                    throw new NotImplementedException($"ENV not implemented: {env}");
            }
        }
    }
}
