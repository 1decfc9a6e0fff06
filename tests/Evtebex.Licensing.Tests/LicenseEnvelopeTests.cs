/*
 * Tests of the envelope: its JSON form through LicenseEnvelopeSerializer and its diagnostic text.
 */
using System;
using System.Text;
using Xunit;

namespace Evtebex.Licensing.Tests
{
    /// <summary>
    /// Writes and reads envelopes as JSON and prints them.
    /// </summary>
    public sealed class LicenseEnvelopeTests
    {
        /// <summary>
        /// JSON fragment with a valid header, using the camelCase member names and the same values
        /// as TestLicense.Header(). The broken documents below are built around it, so each one
        /// fails for only the reason it was made to show.
        /// </summary>
        private const string Header =
            "\"header\":{\"schemaVersion\":1,\"licenseId\":\"L-1\",\"productId\":\"Product\"," +
            "\"customerId\":\"Customer\",\"issuedAtUtc\":1000,\"validFromUtc\":1000," +
            "\"expireAtUtc\":5000,\"maintenanceExpireAtUtc\":3000}";

        [Fact]
        public void JsonRoundTripKeepsEveryField()
        {
            LicenseEnvelope license = TestLicense.Issue(TestLicense.Header(), new byte[] { 1, 2, 3 });
            byte[] json = LicenseEnvelopeSerializer.Serialize(license);

            // The byte and string overloads of Deserialize must both restore the envelope. Headers
            // are compared through their ToString text.
            foreach (LicenseEnvelope read in new[] {
                LicenseEnvelopeSerializer.Deserialize(json),
                LicenseEnvelopeSerializer.Deserialize(Encoding.UTF8.GetString(json))
            }) {
                Assert.Equal(license.Header.ToString(), read.Header.ToString());
                Assert.Equal(license.PayloadBase64, read.PayloadBase64);
                Assert.Equal(license.SignatureBase64, read.SignatureBase64);
            }
        }

        /// <summary>
        /// The inputs are a missing signatureBase64, a null header, a null payload, truncated JSON
        /// and an empty string. Each is expected to surface as FormatException.
        /// </summary>
        [Theory]
        [InlineData("{" + Header + ",\"payloadBase64\":\"AQID\"}")]
        [InlineData("{\"header\":null,\"payloadBase64\":\"AQID\",\"signatureBase64\":\"AA==\"}")]
        [InlineData("{" + Header + ",\"payloadBase64\":null,\"signatureBase64\":\"AA==\"}")]
        [InlineData("{" + Header + ",\"payloadBase64\":")]
        [InlineData("")]
        public void BadJsonIsFormatException(string json)
        {
            Assert.Throws<FormatException>(() => LicenseEnvelopeSerializer.Deserialize(json));
        }

        [Fact]
        public void EnvelopeWithoutSignatureIsNotWritten()
        {
            LicenseEnvelope license = TestLicense.Issue(TestLicense.Header(), new byte[] { 1 });
            // Writing is also expected to reject an envelope without a signature, with the same
            // exception type that reading uses.
            license.SignatureBase64 = null;

            Assert.Throws<FormatException>(() => LicenseEnvelopeSerializer.Serialize(license));
        }

        [Fact]
        public void ToStringShowsHeaderAndLengthsOnly()
        {
            LicenseEnvelope license = TestLicense.Issue(TestLicense.Header(), Encoding.UTF8.GetBytes("secret"));

            string text = license.ToString();
            string empty = new LicenseEnvelope().ToString();

            Assert.Contains(license.Header.ToString(), text);
            // 8 is the Base64 length of the six bytes of "secret". 344 is the Base64 length of the
            // 256-byte signature from a 2048-bit key: 256 / 3 rounded up is 86 groups, and 86 × 4
            // = 344.
            Assert.Contains("PayloadBase64 Length   : 8", text);
            Assert.Contains("SignatureBase64 Length : 344", text);
            // Only lengths may be printed, never the Base64 payload or signature text itself.
            Assert.DoesNotContain(license.PayloadBase64, text);
            Assert.DoesNotContain(license.SignatureBase64, text);
            // A default envelope must print "<null>" for the header and both lengths rather than
            // throw.
            Assert.Contains("[Header]" + Environment.NewLine + "<null>", empty);
            Assert.Contains("PayloadBase64 Length   : <null>", empty);
            Assert.Contains("SignatureBase64 Length : <null>", empty);
        }
    }
}
