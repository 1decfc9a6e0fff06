/*
 * Tests of LicenseValidator: a licence issued and read back as a caller would, then the rules of
 * validation.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Evtebex.Licensing.Tests
{
    /// <summary>
    /// Issues licences with a key generated here and validates them.
    /// </summary>
    public sealed class LicenseValidatorTests
    {
        private static readonly byte[] Payload = Encoding.UTF8.GetBytes("seats=5");

        [Fact]
        public void IssuedLicenseReadFromJsonValidates()
        {
            // Follows the same path as a caller: issue, write JSON, read it back, and take the
            // public key from its XML.
            byte[] json = LicenseEnvelopeSerializer.Serialize(TestLicense.Issue(TestLicense.Header(), Payload));

            LicenseEnvelope read = LicenseEnvelopeSerializer.Deserialize(json);
            RSAParameters publicKey = LicensePublicKeyParser.ParseXml(TestLicense.Key.ToXmlString(false));
            // 2000 lies inside the validity window of 1000 to 5000 and before the maintenance end
            // at 3000.
            LicenseValidationResult result = LicenseValidator.Validate(read, "Product", publicKey, 2000);

            Assert.Equal(LicenseState.Valid, result.State);
            Assert.True(result.IsMaintenanceValid);
        }

        /// <summary>
        /// The rows pin the boundaries. At 999, one second before ValidFromUtc, the licence is
        /// NotYetValid, and maintenance is false even though 999 is before 3000. At 3000, the
        /// maintenance end, it is still maintained. At 5000, ExpireAtUtc itself, it is still Valid,
        /// so both ends are inclusive. At 5001 it is Expired.
        /// </summary>
        [Theory]
        [InlineData(999, LicenseState.NotYetValid, false)]
        [InlineData(3000, LicenseState.Valid, true)]
        [InlineData(5000, LicenseState.Valid, false)]
        [InlineData(5001, LicenseState.Expired, false)]
        public void TimeDecidesStateAndMaintenance(long currentUtc, LicenseState state, bool maintenance)
        {
            LicenseEnvelope license = TestLicense.Issue(TestLicense.Header(), Payload);

            LicenseValidationResult result =
                LicenseValidator.Validate(license, "Product", TestLicense.PublicKey, currentUtc);

            Assert.Equal(state, result.State);
            Assert.Equal(maintenance, result.IsMaintenanceValid);
        }

        [Fact]
        public void ProductIsComparedOrdinally()
        {
            LicenseEnvelope license = TestLicense.Issue(TestLicense.Header(), Payload);

            // "product" differs from "Product" only in case, and that is enough for
            // ProductMismatch.
            Assert.Equal(LicenseState.ProductMismatch,
                LicenseValidator.Validate(license, "product", TestLicense.PublicKey, 2000).State);
        }

        [Theory]
        [InlineData("header changed")]
        [InlineData("payload changed")]
        [InlineData("other key")]
        [InlineData("empty LicenseId")]
        [InlineData("ValidFromUtc after ExpireAtUtc")]
        [InlineData("signature not Base64")]
        public void ChangedOrMalformedLicenseIsInvalid(string change)
        {
            // The empty LicenseId and ValidFromUtc 6000 cases are signed over their own bad
            // values, so the signature matches. Invalid must then come from the header checks
            // rather than from verification.
            LicenseHeader header = TestLicense.Header();
            if (change == "empty LicenseId") {
                header.LicenseId = string.Empty;
            } else if (change == "ValidFromUtc after ExpireAtUtc") {
                header.ValidFromUtc = 6000;
            }
            using RSA otherKey = change == "other key" ? RSA.Create(2048) : null;
            LicenseEnvelope license = TestLicense.Issue(header, Payload, otherKey);
            if (change == "header changed") {
                // Issue stores this same header object in the envelope, so changing it after
                // signing alters the signed content.
                header.ExpireAtUtc++;
            } else if (change == "payload changed") {
                license.PayloadBase64 = LicensePayloadCodec.Encode(Encoding.UTF8.GetBytes("seats=6"));
            } else if (change == "signature not Base64") {
                license.SignatureBase64 = "not*base64";
            }

            Assert.Equal(LicenseState.Invalid,
                LicenseValidator.Validate(license, "Product", TestLicense.PublicKey, 2000).State);
        }

        [Fact]
        public void OtherSchemaVersionIsUnsupported()
        {
            LicenseEnvelope license = TestLicense.Issue(TestLicense.Header(), Payload);
            // Schema version 2 must give UnsupportedSchema, a state separate from Invalid.
            license.Header.SchemaVersion = 2;

            Assert.Equal(LicenseState.UnsupportedSchema,
                LicenseValidator.Validate(license, "Product", TestLicense.PublicKey, 2000).State);
        }

        [Fact]
        public void CallerErrorsThrow()
        {
            LicenseEnvelope license = TestLicense.Issue(TestLicense.Header(), Payload);

            // A null envelope, a negative time and an empty key are caller errors: they throw
            // instead of producing a state.
            Assert.Throws<ArgumentNullException>(
                () => LicenseValidator.Validate(null, "Product", TestLicense.PublicKey, 2000));
            Assert.Throws<ArgumentOutOfRangeException>(
                () => LicenseValidator.Validate(license, "Product", TestLicense.PublicKey, -1));
            Assert.Throws<ArgumentException>(
                () => LicenseValidator.Validate(license, "Product", new RSAParameters(), 2000));
        }

        [Fact]
        public void DateTimeOffsetOverloadDropsSubSecondsLikeSeconds()
        {
            LicenseHeader header = TestLicense.Header();
            LicenseEnvelope license = TestLicense.Issue(header, Payload);

            // 999 ms past ExpireAt must count as the whole second 5000, so the result is Valid. If
            // the time were rounded up to 5001, the licence would be Expired.
            LicenseValidationResult result = LicenseValidator.Validate(
                license, "Product", TestLicense.PublicKey, header.ExpireAt.AddMilliseconds(999));

            Assert.Equal(
                LicenseValidator.Validate(license, "Product", TestLicense.PublicKey, header.ExpireAtUtc).State,
                result.State);
            Assert.Equal(LicenseState.Valid, result.State);
        }
    }
}
