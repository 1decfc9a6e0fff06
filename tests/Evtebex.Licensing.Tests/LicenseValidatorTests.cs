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
        private static readonly RSA Key = RSA.Create(2048);

        [Fact]
        public void IssuedLicenseReadFromJsonValidates()
        {
            var header = new LicenseHeader {
                LicenseId = "L-1",
                ProductId = "Product",
                CustomerId = "Customer",
                IssuedAtUtc = 1000,
                ValidFromUtc = 1000,
                ExpireAtUtc = 5000,
                MaintenanceExpireAtUtc = 3000
            };
            byte[] payload = Encoding.UTF8.GetBytes("seats=5");
            byte[] signature = LicenseCrypto.Sign(
                LicenseCanonicalSerializer.Serialize(header, payload),
                Key.ExportParameters(true));
            byte[] json = LicenseEnvelopeSerializer.Serialize(new LicenseEnvelope {
                Header = header,
                PayloadBase64 = LicensePayloadCodec.Encode(payload),
                SignatureBase64 = Convert.ToBase64String(signature)
            });

            LicenseEnvelope read = LicenseEnvelopeSerializer.Deserialize(json);
            RSAParameters publicKey = LicensePublicKeyParser.ParseXml(Key.ToXmlString(false));
            LicenseValidationResult result = LicenseValidator.Validate(read, "Product", publicKey, 2000);

            Assert.Equal(LicenseState.Valid, result.State);
            Assert.True(result.IsMaintenanceValid);
        }
    }
}
