using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using QuasaRia.Core.Helpers.Licencing;
using Xunit;

namespace QuasaRia.Tests.Licencing
{
    public class LicenceKeyValidatorTests
    {
        [Fact]
        public void AWellFormedKeySignedByAnyOtherKeyIsRefused()
        {
            var licence = XElement.Parse("<License><Type>Standard</Type><Expiration>2099-01-01T00:00:00Z</Expiration><Quantity>5</Quantity></License>");
            using (var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var data = Encoding.UTF8.GetBytes(licence.ToString(SaveOptions.DisableFormatting));
                licence.Add(new XElement("Signature", Convert.ToBase64String(ecdsa.SignData(data, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence))));
            }

            var result = LicenceKeyValidator.Validate(licence.ToString(), true);

            Assert.False(result.IsValid);
            Assert.NotEmpty(result.ValidationFailures);
        }

        [Fact]
        public void AnEmptyKeyIsRefusedWithAMessage()
        {
            var result = LicenceKeyValidator.Validate(string.Empty, false);

            Assert.False(result.IsValid);
            Assert.StartsWith("Unexpected error", Assert.Single(result.ValidationFailures).Message);
        }
    }
}
