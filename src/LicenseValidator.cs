/*
 * Decides a license's state in a fixed order: caller argument errors throw, then the header shape
 * is checked, then the signature over the canonical bytes, then the product and time checks. Every
 * malformed or unverifiable case collapses to Invalid. As a result, ProductMismatch, NotYetValid
 * and Expired are only reported for data whose signature verified.
 */
using System;
using System.Security.Cryptography;

namespace Evtebex.Licensing;

/// <summary>
/// 严格验证内嵌公钥授权包的格式、签名和授权状态。
/// </summary>
public static class LicenseValidator
{
    public static LicenseValidationResult Validate(
        LicenseEnvelope license,
        string expectedProductId,
        RSAParameters publicKey,
        long currentUtc)
    {
        if (license == null) {
            throw new ArgumentNullException(nameof(license));
        }
        if (expectedProductId == null) {
            throw new ArgumentNullException(nameof(expectedProductId));
        }
        if (currentUtc < 0) {
            throw new ArgumentOutOfRangeException(nameof(currentUtc));
        }
        if (publicKey.Modulus == null || publicKey.Modulus.Length == 0 ||
            publicKey.Exponent == null || publicKey.Exponent.Length == 0) {
            throw new ArgumentException(
                "公钥必须包含非空 Modulus 和 Exponent。",
                nameof(publicKey));
        }

        LicenseHeader header = license.Header;
        if (header == null) {
            return Result(LicenseState.Invalid);
        }
        // Schema support is checked before the signature, so UnsupportedSchema is reported from
        // unverified header data.
        if (!LicenseSchema.IsSupported(header.SchemaVersion)) {
            return Result(LicenseState.UnsupportedSchema);
        }
        // CustomerId may be null or empty, and ValidFromUtc may be 0. If ValidFromUtc is set it
        // must not be after ExpireAtUtc, so ValidFrom 500 with ExpireAt 400 is Invalid while equal
        // values pass.
        if (string.IsNullOrEmpty(header.LicenseId) ||
            string.IsNullOrEmpty(header.ProductId) ||
            string.IsNullOrEmpty(license.SignatureBase64) ||
            license.PayloadBase64 == null ||
            header.IssuedAtUtc < 0 ||
            header.ValidFromUtc < 0 ||
            header.ExpireAtUtc <= 0 ||
            header.MaintenanceExpireAtUtc <= 0 ||
            header.ValidFromUtc > 0 && header.ExpireAtUtc < header.ValidFromUtc) {
            return Result(LicenseState.Invalid);
        }

        // Decoding, canonical serialization and verification errors all land in the catches below
        // and yield Invalid instead of throwing.
        try {
            byte[] payload = LicensePayloadCodec.Decode(license.PayloadBase64);
            byte[] signature = Convert.FromBase64String(license.SignatureBase64);
            byte[] canonicalData = LicenseCanonicalSerializer.Serialize(header, payload);
            if (!LicenseCrypto.Verify(canonicalData, signature, publicKey)) {
                return Result(LicenseState.Invalid);
            }
        } catch (FormatException) {
            return Result(LicenseState.Invalid);
        } catch (ArgumentException) {
            return Result(LicenseState.Invalid);
        } catch (CryptographicException) {
            return Result(LicenseState.Invalid);
        } catch (NotSupportedException) {
            return Result(LicenseState.Invalid);
        }

        if (!string.Equals(header.ProductId, expectedProductId, StringComparison.Ordinal)) {
            return Result(LicenseState.ProductMismatch);
        }
        if (header.ValidFromUtc != 0 && currentUtc < header.ValidFromUtc) {
            return Result(LicenseState.NotYetValid);
        }
        // The comparison is strict, so with ExpireAtUtc 1000 the license is Valid at 1000 and
        // Expired at 1001. Maintenance uses the same inclusive end.
        if (currentUtc > header.ExpireAtUtc) {
            return Result(LicenseState.Expired);
        }

        return new LicenseValidationResult(
            LicenseState.Valid,
            currentUtc <= header.MaintenanceExpireAtUtc);
    }

    /// <summary>
    /// ToUnixTimeSeconds drops sub-second parts. Times before the Unix epoch give a negative value
    /// and hit the ArgumentOutOfRangeException above.
    /// </summary>
    public static LicenseValidationResult Validate(
        LicenseEnvelope license,
        string expectedProductId,
        RSAParameters publicKey,
        DateTimeOffset currentTime) =>
        Validate(
            license,
            expectedProductId,
            publicKey,
            currentTime.ToUnixTimeSeconds());

    private static LicenseValidationResult Result(LicenseState state) =>
        new LicenseValidationResult(state, false);
}
