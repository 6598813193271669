// Stand-in for the licensing library (not served by NuGet here): only the members that the
// project calls. A licence is an XML document, signed with RSA over its content.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Standard.Licensing.Validation;

namespace Standard.Licensing
{
    public enum LicenseType { Trial, Standard }

    public class Customer
    {
        public string Name { get; internal set; }
        public string Email { get; internal set; }
    }

    public class LicenseAttributes
    {
        private readonly XElement _element;
        internal LicenseAttributes(XElement element) { _element = element; }

        /// <summary>The value of the attribute with that name, or null when there is none.</summary>
        public string Get(string name) =>
            _element?.Elements("Attribute").FirstOrDefault(a => (string)a.Attribute("name") == name)?.Value;
    }

    /// <summary>
    /// &lt;License&gt; with Type, Expiration, Customer (Name, Email), LicenseAttributes
    /// (&lt;Attribute name="..."&gt;) and Signature: Base64 RSA-SHA256 over the document
    /// without its Signature element.
    /// </summary>
    public class License
    {
        internal XElement Root { get; }

        private License(XElement root) { Root = root; }

        public static License Load(string xml) => new License(XDocument.Parse(xml).Root);

        public LicenseType Type => (LicenseType)Enum.Parse(typeof(LicenseType), (string)Root.Element("Type"));

        public DateTime Expiration =>
            DateTime.Parse((string)Root.Element("Expiration"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        public Customer Customer => new Customer
        {
            Name = (string)Root.Element("Customer")?.Element("Name"),
            Email = (string)Root.Element("Customer")?.Element("Email")
        };

        public LicenseAttributes AdditionalAttributes => new LicenseAttributes(Root.Element("LicenseAttributes"));

        public ValidationChain Validate() => new ValidationChain(this);
    }
}
