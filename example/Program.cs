/*
 * The library's example: an issuer signs a licence with a key pair made here, writes it as JSON,
 * and a program holding only the public key XML reads and validates it at two times.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Evtebex.Licensing;

using RSA key = RSA.Create(2048);
long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
var header = new LicenseHeader {
    LicenseId = "LIC-0001",
    ProductId = "Example.Product",
    CustomerId = "Example Customer",
    IssuedAtUtc = now,
    ValidFromUtc = now,
    ExpireAtUtc = now + 30 * 86400,
    MaintenanceExpireAtUtc = now + 10 * 86400
};
byte[] payload = Encoding.UTF8.GetBytes("seats=5");
byte[] signature = LicenseCrypto.Sign(
    LicenseCanonicalSerializer.Serialize(header, payload),
    key.ExportParameters(true));
var license = new LicenseEnvelope {
    Header = header,
    PayloadBase64 = LicensePayloadCodec.Encode(payload),
    SignatureBase64 = Convert.ToBase64String(signature)
};
byte[] json = LicenseEnvelopeSerializer.Serialize(license);

LicenseEnvelope read = LicenseEnvelopeSerializer.Deserialize(json);
RSAParameters publicKey = LicensePublicKeyParser.ParseXml(key.ToXmlString(false));
Console.WriteLine(read);
foreach (long time in new[] { now + 86400, header.ExpireAtUtc + 1 }) {
    LicenseValidationResult result = LicenseValidator.Validate(read, "Example.Product", publicKey, time);
    Console.WriteLine(
        $"At {time}: State={result.State}, IsValid={result.IsValid}, " +
        $"IsMaintenanceValid={result.IsMaintenanceValid}");
}
