// Stand-in for the licensing library: the validation chain that License.Validate() starts.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Standard.Licensing.Validation
{
    public class ValidationFailure
    {
        public string Message { get; }
        internal ValidationFailure(string message) { Message = message; }
    }

    public class ValidationChain
    {
        private readonly License _license;
        private readonly List<ValidationFailure> _failures = new List<ValidationFailure>();

        internal ValidationChain(License license) { _license = license; }

        /// <summary>Checks the Signature element against an RSA public key in .NET's XML key form.</summary>
        public ValidationChain Signature(string publicKeyXml)
        {
            if (!IsSignatureValid(publicKeyXml))
                _failures.Add(new ValidationFailure("The licence's signature is missing or does not match its content."));
            return this;
        }

        public ValidationChain ExpirationDate(DateTime now)
        {
            if (_license.Expiration < now)
                _failures.Add(new ValidationFailure("The licence has expired."));
            return this;
        }

        public IEnumerable<ValidationFailure> AssertValidLicense() => _failures;

        private bool IsSignatureValid(string publicKeyXml)
        {
            var content = new XElement(_license.Root);
            var signature = content.Element("Signature");
            if (signature == null)
                return false;
            signature.Remove();
            try
            {
                using (var rsa = RSA.Create())
                {
                    rsa.FromXmlString(publicKeyXml);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(content.ToString(SaveOptions.DisableFormatting)),
                        Convert.FromBase64String(signature.Value), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
