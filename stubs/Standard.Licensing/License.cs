// Stand-in for Standard.Licensing's License, LicenseType and LicenseAttributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Org.BouncyCastle.Security;
using Standard.Licensing.Validation;

namespace Standard.Licensing
{
    /// <summary>
    /// A licence: an XML document whose Signature element holds an ECDSA (SHA-256) signature, base64
    /// DER, over the document without that element. Example:
    /// &lt;License&gt;&lt;Type&gt;Trial&lt;/Type&gt;&lt;Expiration&gt;2030-01-31T00:00:00Z&lt;/Expiration&gt;
    /// &lt;Quantity&gt;5&lt;/Quantity&gt;&lt;ProductFeatures&gt;&lt;Feature name="XL"&gt;5&lt;/Feature&gt;&lt;/ProductFeatures&gt;
    /// &lt;Signature&gt;…&lt;/Signature&gt;&lt;/License&gt;
    /// </summary>
    public class License
    {
        private readonly XElement xml;

        private License(XElement xml)
        {
            this.xml = xml;
        }

        public LicenseType Type => (LicenseType)Enum.Parse(typeof(LicenseType), this.Value("Type") ?? nameof(LicenseType.Standard), true);

        /// <summary>
        /// Number of users (0 when not given).
        /// </summary>
        public int Quantity => int.Parse(this.Value("Quantity") ?? "0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Expiry in UTC (DateTime.MaxValue when not given).
        /// </summary>
        public DateTime Expiration => this.Value("Expiration") is string expiration
            ? DateTime.Parse(expiration, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
            : DateTime.MaxValue;

        public LicenseAttributes ProductFeatures => new LicenseAttributes(this.xml.Element("ProductFeatures"));

        /// <summary>
        /// Reads a licence from its XML, or from that XML base64-encoded between header and footer
        /// lines starting with "-----".
        /// </summary>
        public static License Load(string xmlData)
        {
            var text = xmlData.Trim();
            if (!text.StartsWith("<"))
            {
                var base64 = string.Concat(text.Split('\n').Select(l => l.Trim()).Where(l => !l.StartsWith("-----")));
                text = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }

            return new License(XElement.Parse(text));
        }

        public IStartValidationChain Validate()
        {
            return new ValidationChain(this);
        }

        /// <summary>
        /// True when the Signature element verifies with the public key (base64 DER
        /// SubjectPublicKeyInfo of an EC key).
        /// </summary>
        internal bool VerifySignature(string publicKey)
        {
            var signature = this.Value("Signature");
            if (signature == null)
            {
                return false;
            }

            var signed = new XElement(this.xml);
            signed.Element("Signature").Remove();
            var data = Encoding.UTF8.GetBytes(signed.ToString(SaveOptions.DisableFormatting));

            try
            {
                var signer = SignerUtilities.GetSigner("SHA256withECDSA");
                signer.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)));
                signer.BlockUpdate(data, 0, data.Length);
                return signer.VerifySignature(Convert.FromBase64String(signature));
            }
            catch (Exception)
            {
                // A key or signature that cannot be read verifies nothing.
                return false;
            }
        }

        private string Value(string name) => this.xml.Element(name)?.Value;
    }

    public enum LicenseType
    {
        Trial,
        Standard
    }

    /// <summary>
    /// Name/value pairs of a licence, e.g. its product features.
    /// </summary>
    public class LicenseAttributes
    {
        private readonly XElement xml;

        internal LicenseAttributes(XElement xml)
        {
            this.xml = xml;
        }

        public IDictionary<string, string> GetAll()
        {
            var all = new Dictionary<string, string>();
            foreach (var feature in this.xml?.Elements("Feature") ?? Enumerable.Empty<XElement>())
            {
                all[(string)feature.Attribute("name")] = feature.Value;
            }

            return all;
        }
    }
}
