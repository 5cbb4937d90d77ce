using System;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Web
{
    /// <summary>
    /// Accepts a server certificate when its chain builds without errors and it names the host, or
    /// when the chain reports an untrusted root and the certificate's thumbprint matches
    /// CertificateThumbprint.
    /// </summary>
    public class SelfSignedCertificateValidator
    {
        public string CertificateThumbprint { get; set; }

        public bool Validate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var certWithNoParentIsValid = false;

            try
            {
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                // Revocation is not checked, so no revocation status can appear in ChainStatus.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                // A chain that builds without errors leaves ChainStatus empty.
                certWithNoParentIsValid = chain.Build(new X509Certificate2(certificate)) && !sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch);

                if (chain.ChainStatus.Any())
                {
                    certWithNoParentIsValid = chain.ChainStatus.All(s => s.Status == X509ChainStatusFlags.NoError);

                    if (!certWithNoParentIsValid)
                    {
                        // For a self signed cert with an untrusted root, accept it only if its thumbprint matches the expected one.
                        if (chain.ChainStatus.Any(s => s.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            // The comparison ignores case, for example "ab12" matches "AB12". A
                            // null CertificateThumbprint never matches.
                            certWithNoParentIsValid = certificate.Thumbprint.Equals(this.CertificateThumbprint, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while building or inspecting the chain is logged and rejects the
                // certificate.
                IocContainer.Instance.Get<IOldLogger>().Error<SelfSignedCertificateValidator>("An unexpected error occurred while validating the certificate.", e);
                certWithNoParentIsValid = false;
            }

            return certWithNoParentIsValid;
        }
    }
}
