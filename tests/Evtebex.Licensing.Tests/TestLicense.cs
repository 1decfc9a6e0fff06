/*
 * Shared by the tests: one RSA key pair generated here, a header with known times, and issuing a
 * licence as an issuer does.
 */
using System;
using System.Security.Cryptography;

namespace Evtebex.Licensing.Tests
{
    /// <summary>
    /// Issues test licences valid from 1000 to 5000 with maintenance until 3000.
    /// </summary>
    internal static class TestLicense
    {
        internal static readonly RSA Key = RSA.Create(2048);

        internal static readonly RSAParameters PublicKey = Key.ExportParameters(false);

        internal static LicenseHeader Header() => new LicenseHeader {
            LicenseId = "L-1",
            ProductId = "Product",
            CustomerId = "Customer",
            IssuedAtUtc = 1000,
            ValidFromUtc = 1000,
            ExpireAtUtc = 5000,
            MaintenanceExpireAtUtc = 3000
        };

        internal static LicenseEnvelope Issue(LicenseHeader header, byte[] payload, RSA key = null)
        {
            byte[] signature = LicenseCrypto.Sign(
                LicenseCanonicalSerializer.Serialize(header, payload),
                (key ?? Key).ExportParameters(true));
            return new LicenseEnvelope {
                Header = header,
                PayloadBase64 = LicensePayloadCodec.Encode(payload),
                SignatureBase64 = Convert.ToBase64String(signature)
            };
        }
    }
}
