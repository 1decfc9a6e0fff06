/*
 * Converts opaque payload bytes to and from standard Base64. The same encoding feeds both the
 * envelope and the canonical signed text.
 */
using System;

namespace Evtebex.Licensing;

/// <summary>
/// 编码和解码不透明的 License 载荷字节。
/// </summary>
public static class LicensePayloadCodec
{
    /// <summary>
    /// 将不透明载荷字节编码为 Base64。
    /// </summary>
    public static string Encode(byte[] payload)
    {
        if (payload == null) {
            throw new ArgumentNullException(nameof(payload));
        }
        return Convert.ToBase64String(payload);
    }

    /// <summary>
    /// 从 Base64 解码不透明载荷字节。
    /// </summary>
    public static byte[] Decode(string payloadBase64)
    {
        if (payloadBase64 == null) {
            throw new ArgumentNullException(nameof(payloadBase64));
        }
        // Malformed input throws FormatException, which LicenseValidator maps to Invalid.
        return Convert.FromBase64String(payloadBase64);
    }
}
