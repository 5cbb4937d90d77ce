using System;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using QuasaRia.Core.Web;
using Xunit;

namespace QuasaRia.Tests.Web
{
    public class SelfSignedCertificateValidatorTests
    {
        [Fact]
        public void ACertificateWhoseChainBuildsWithoutErrorsIsAcceptedForItsHostAndAnUntrustedOneIsNot()
        {
            using var key = RSA.Create(2048);
            using var certificate = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            using var trusted = new X509Chain();
            trusted.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            trusted.ChainPolicy.CustomTrustStore.Add(certificate);

            Assert.True(new SelfSignedCertificateValidator().Validate(null, certificate, trusted, SslPolicyErrors.None));
            Assert.False(new SelfSignedCertificateValidator().Validate(null, certificate, trusted, SslPolicyErrors.RemoteCertificateNameMismatch));
            Assert.False(new SelfSignedCertificateValidator().Validate(null, certificate, new X509Chain(), SslPolicyErrors.RemoteCertificateChainErrors));
        }
    }
}
