/*
 * Tests of LicensePublicKeyParser on the public XML of a generated key and on broken variants of it.
 */
using System;
using System.Security.Cryptography;
using Xunit;

namespace Evtebex.Licensing.Tests
{
    /// <summary>
    /// Parses RSAKeyValue XML built from the shared test key.
    /// </summary>
    public sealed class LicensePublicKeyParserTests
    {
        /// <summary>
        /// Base64 modulus of the shared key, substituted for {0} in the XML templates by
        /// string.Format.
        /// </summary>
        private static readonly string Modulus = Convert.ToBase64String(TestLicense.PublicKey.Modulus);

        [Fact]
        public void ParseXmlGivesModulusAndExponent()
        {
            RSAParameters key = LicensePublicKeyParser.ParseXml(TestLicense.Key.ToXmlString(false));

            Assert.Equal(TestLicense.PublicKey.Modulus, key.Modulus);
            Assert.Equal(TestLicense.PublicKey.Exponent, key.Exponent);
        }

        /// <summary>
        /// Each template breaks one rule: a private D element, a DOCTYPE with an entity
        /// declaration, an unknown element, a repeated Exponent, a second root element, a missing
        /// Exponent, and a modulus that is not Base64. All of them must give FormatException.
        /// </summary>
        [Theory]
        [InlineData("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>AQAB</Exponent><D>AQAB</D></RSAKeyValue>")]
        [InlineData("<!DOCTYPE RSAKeyValue [<!ENTITY e \"AQAB\">]><RSAKeyValue><Modulus>{0}</Modulus>" +
            "<Exponent>AQAB</Exponent></RSAKeyValue>")]
        [InlineData("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>AQAB</Exponent><Foo>AQAB</Foo></RSAKeyValue>")]
        [InlineData("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>AQAB</Exponent><Exponent>AQAB</Exponent></RSAKeyValue>")]
        [InlineData("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>AQAB</Exponent></RSAKeyValue><RSAKeyValue/>")]
        [InlineData("<RSAKeyValue><Modulus>{0}</Modulus></RSAKeyValue>")]
        [InlineData("<RSAKeyValue><Modulus>not*base64</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>")]
        public void BadXmlIsFormatException(string xmlFormat)
        {
            Assert.Throws<FormatException>(
                () => LicensePublicKeyParser.ParseXml(string.Format(xmlFormat, Modulus)));
        }

        /// <summary>
        /// The first row supplies an even modulus ("AAQ=") with a normal exponent. The second keeps
        /// the real modulus with an exponent of one ("AQ=="). These are well-formed XML with
        /// unusable key values, so they are expected to throw CryptographicException rather than
        /// FormatException.
        /// </summary>
        [Theory]
        [InlineData("AAQ=", "AQAB")]
        [InlineData(null, "AQ==")]
        public void EvenValueOrOneIsCryptographicException(string modulus, string exponent)
        {
            Assert.Throws<CryptographicException>(() => LicensePublicKeyParser.ParseXml(
                "<RSAKeyValue><Modulus>" + (modulus ?? Modulus) + "</Modulus><Exponent>" + exponent +
                "</Exponent></RSAKeyValue>"));
        }
    }
}
