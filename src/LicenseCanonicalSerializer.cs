/*
 * Builds the exact byte sequence that is signed and later verified: a fixed-order list of
 * key=value lines covering every header field and the Base64 payload, encoded as UTF-8. Any change
 * to field order, separators or encoding changes the bytes and makes existing signatures fail.
 */
using System;
using System.Globalization;
using System.Text;

namespace Evtebex.Licensing;

/// <summary>
/// 生成 License 签名与验签统一使用的标准文本。
/// </summary>
public static class LicenseCanonicalSerializer
{
    public static byte[] Serialize(LicenseHeader header, byte[] payload)
    {
        if (header == null) {
            throw new ArgumentNullException(nameof(header));
        }
        if (payload == null) {
            throw new ArgumentNullException(nameof(payload));
        }
        if (!LicenseSchema.IsSupported(header.SchemaVersion)) {
            throw new NotSupportedException("不支持指定的公共 License 协议版本。");
        }
        // The throw branch is only reached if IsSupported admits a version other than
        // CurrentVersion.
        return header.SchemaVersion == LicenseSchema.CurrentVersion
            ? SerializeV1(header, payload)
            : throw new NotSupportedException("尚未实现指定版本的 Canonical 序列化。");
    }

    private static byte[] SerializeV1(LicenseHeader header, byte[] payload)
    {
        var utf8 = new UTF8Encoding(false);
        // Strings are Base64 of their UTF-8 bytes, so a newline or '=' inside an identifier cannot
        // shift lines; for example, LicenseId "A" becomes the line LicenseId=QQ==. The last line
        // has no trailing newline.
        string canonicalText =
            $"SchemaVersion={header.SchemaVersion.ToString(CultureInfo.InvariantCulture)}\n" +
            $"LicenseId={EncodeString(header.LicenseId, utf8)}\n" +
            $"ProductId={EncodeString(header.ProductId, utf8)}\n" +
            $"CustomerId={EncodeString(header.CustomerId, utf8)}\n" +
            $"IssuedAtUtc={header.IssuedAtUtc.ToString(CultureInfo.InvariantCulture)}\n" +
            $"ValidFromUtc={header.ValidFromUtc.ToString(CultureInfo.InvariantCulture)}\n" +
            $"ExpireAtUtc={header.ExpireAtUtc.ToString(CultureInfo.InvariantCulture)}\n" +
            $"MaintenanceExpireAtUtc={header.MaintenanceExpireAtUtc.ToString(CultureInfo.InvariantCulture)}\n" +
            $"PayloadBase64={LicensePayloadCodec.Encode(payload)}";

        return utf8.GetBytes(canonicalText);
    }

    /// <summary>
    /// Null and empty strings both encode as an empty value, so they sign identically.
    /// </summary>
    private static string EncodeString(string value, Encoding encoding) =>
        Convert.ToBase64String(encoding.GetBytes(value ?? string.Empty));
}
