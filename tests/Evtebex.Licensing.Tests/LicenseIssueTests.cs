/*
 * Tests of issuing: the canonical signed text and the RSA-SHA256 signature over it.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Evtebex.Licensing.Tests
{
    /// <summary>
    /// Checks LicenseCanonicalSerializer and LicenseCrypto with the shared test key.
    /// </summary>
    public sealed class LicenseIssueTests
    {
        [Fact]
        public void CanonicalTextIsExactAndItsSignatureVerifies()
        {
            // CustomerId is null here so the test pins how a missing string is written: as an
            // empty value after "CustomerId=".
            var header = new LicenseHeader {
                LicenseId = "A",
                ProductId = "P",
                CustomerId = null,
                IssuedAtUtc = 10,
                ValidFromUtc = 20,
                ExpireAtUtc = 30,
                MaintenanceExpireAtUtc = 40
            };

            byte[] canonical = LicenseCanonicalSerializer.Serialize(header, new byte[] { 1, 2, 3 });
            byte[] signature = LicenseCrypto.Sign(canonical, TestLicense.Key.ExportParameters(true));

            // The fields come in a fixed order, one per line, separated by "\n" with no trailing
            // newline. Strings are Base64 of their UTF-8 bytes ("A" gives QQ==, "P" gives UA==).
            // Times are decimal, and the payload bytes 1, 2, 3 give AQID.
            Assert.Equal(
                "SchemaVersion=1\nLicenseId=QQ==\nProductId=UA==\nCustomerId=\nIssuedAtUtc=10\n" +
                "ValidFromUtc=20\nExpireAtUtc=30\nMaintenanceExpireAtUtc=40\nPayloadBase64=AQID",
                Encoding.UTF8.GetString(canonical));
            // Verification uses only the exported public parameters, as a licence reader would.
            Assert.True(LicenseCrypto.Verify(canonical, signature, TestLicense.PublicKey));
        }

        [Fact]
        public void PrivateKeyWithoutCrtPartsIsRefused()
        {
            RSAParameters full = TestLicense.Key.ExportParameters(true);
            // These parameters keep Modulus, Exponent and D but drop P, Q, DP, DQ and InverseQ.
            // Sign is expected to refuse them with ArgumentException.
            var onlyD = new RSAParameters { Modulus = full.Modulus, Exponent = full.Exponent, D = full.D };

            Assert.Throws<ArgumentException>(() => LicenseCrypto.Sign(new byte[] { 1 }, onlyD));
        }

        [Fact]
        public void SignatureOfWrongLengthDoesNotVerify()
        {
            byte[] data = { 1 };
            byte[] signature = LicenseCrypto.Sign(data, TestLicense.Key.ExportParameters(true));

            // signature[..^1] drops the last byte, leaving 255 of 256 bytes. Verify must return
            // false for it rather than throw.
            Assert.False(LicenseCrypto.Verify(data, signature[..^1], TestLicense.PublicKey));
        }
    }
}
