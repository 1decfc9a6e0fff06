/*
 * Turns an RSAKeyValue XML string into public RSA parameters, accepting only a root with exactly
 * one Modulus and one Exponent child and nothing else. ParseXml walks the document with a
 * forward-only reader and collects the two Base64 strings. It then hands them to FromBase64, which
 * decodes them, requires each to be an odd number above 1 and test-imports them into RSA.
 * Structural problems surface as FormatException, and import failures surface as
 * CryptographicException or ArgumentException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Evtebex.Licensing;

/// <summary>
/// 解析内置 RSA 公钥 XML，并结构化校验 Base64 参数。
/// </summary>
public static class LicensePublicKeyParser
{
    public static RSAParameters ParseXml(string xml)
    {
        if (xml == null) {
            throw new ArgumentNullException(nameof(xml));
        }

        if (string.IsNullOrWhiteSpace(xml)) {
            throw new ArgumentException("公钥XML不能为空。", nameof(xml));
        }

        string modulusValue = null;
        string exponentValue = null;

        try {
            using var reader = new StringReader (xml);
            // DTDs are prohibited and no resolver is set, so entity declarations raise
            // XmlException, which the catch below turns into FormatException.
            var settings = new XmlReaderSettings {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                ConformanceLevel = ConformanceLevel.Document
            };
            using var xmlReader = XmlReader.Create(reader,settings);
            if (xmlReader.MoveToContent() != XmlNodeType.Element ||
                xmlReader.Name != "RSAKeyValue" ||
                xmlReader.NamespaceURI.Length > 0 ||
                xmlReader.HasAttributes ||
                xmlReader.IsEmptyElement) {
                throw new FormatException("公钥XML必须是非空RSAKeyValue。");
            }

            xmlReader.ReadStartElement();
            while (xmlReader.MoveToContent() == XmlNodeType.Element) {
                string name = xmlReader.Name;
                // Private-key element names are checked before the general allow-list, so such
                // input gets its own error message.
                if (name is "D" or "P" or "Q" or "DP" or "DQ" or "InverseQ") {
                    throw new FormatException("公钥XML包含私钥字段，拒绝解析。");
                }

                if (xmlReader.NamespaceURI.Length > 0 ||
                    xmlReader.HasAttributes ||
                    name != "Modulus" && name != "Exponent") {
                    throw new FormatException("公钥XML只允许Modulus和Exponent节点。");
                }

                if (name == "Modulus" && modulusValue != null ||
                    name == "Exponent" && exponentValue != null) {
                    throw new FormatException("公钥XML包含重复节点。");
                }

                // Reads the text and moves past the child's end tag; a child containing nested
                // elements throws XmlException here.
                string value = xmlReader.ReadElementContentAsString();
                if (name == "Modulus") {
                    modulusValue = value;
                } else {
                    exponentValue = value;
                }
            }

            // If the loop stopped on text or on anything other than the root's end tag, this call
            // throws XmlException.
            xmlReader.ReadEndElement();
            if (xmlReader.MoveToContent() != XmlNodeType.None) {
                throw new FormatException("公钥XML包含额外内容。");
            }
        } catch (XmlException) {
            throw new FormatException("公钥XML格式错误或包含被禁止的DTD/实体。");
        }
        if (modulusValue == null || exponentValue == null) {
            throw new FormatException("公钥XML缺少Modulus或Exponent。");
        }

        RSAParameters parameters = FromBase64(modulusValue, exponentValue);
        return parameters;
    }

    /// <summary>
    /// 解析并校验 RSA 公钥参数。
    /// </summary>
    public static RSAParameters FromBase64(string modulus, string exponent)
    {
        RSAParameters parameters = new RSAParameters {
            Modulus = DecodeBase64(modulus, nameof(modulus)),
            Exponent = DecodeBase64(exponent, nameof(exponent))
        };
        if (!IsValidPublicKey(parameters.Modulus) || !IsValidPublicKey(parameters.Exponent)) {
            throw new CryptographicException("RSA公钥参数必须是大于1的正奇数。");
        }

        using RSA rsa = RSA.Create();
        // The trial import lets the platform reject parameters it cannot use. The instance is then
        // discarded and only the parameters are returned, and the rethrown exceptions carry a
        // fixed message with no inner exception.
        try {
            rsa.ImportParameters(parameters);
        } catch (CryptographicException) {
            throw new CryptographicException("RSA公钥参数无法导入。");
        } catch (ArgumentException) {
            throw new ArgumentException("RSA公钥参数无法导入。");
        }
        return parameters;
    }
    /// <summary>
    /// Reads the big-endian bytes as an unsigned integer and accepts it only if it is odd and above
    /// 1. For example, {0x03} passes, {0x00, 0x01} fails because only the value 1 remains after the
    /// leading zero, and {0x02} fails the parity test. DecodeBase64 guarantees at least one byte,
    /// so value[^1] exists.
    /// </summary>
    private static bool IsValidPublicKey(byte[] value)
    {
        if ((value[^1] & 1) == 0) {
            return false;
        }
        int leadingZeroCount = 0;
        while (leadingZeroCount < value.Length - 1 && value[leadingZeroCount] == 0) {
            leadingZeroCount++;
        }
        return leadingZeroCount < value.Length - 1 || value[leadingZeroCount] > 1;
    }

    /// <summary>
    /// Maps input problems to exceptions: null gives ArgumentNullException, blank gives
    /// ArgumentException, bad Base64 gives FormatException naming the parameter, and an empty
    /// decode result gives ArgumentException.
    /// </summary>
    private static byte[] DecodeBase64(string value, string parameterName)
    {
        if (value == null) {
            throw new ArgumentNullException(parameterName);
        }
        if (string.IsNullOrWhiteSpace(value)) {
            throw new ArgumentException("公钥Base64参数不能为空。", parameterName);
        }
        byte[] decodedValue;
        try {
            decodedValue = Convert.FromBase64String(value);
        } catch (FormatException) {
            throw new FormatException($"公钥{parameterName}不是有效Base64。");
        }
        if (decodedValue.Length == 0) {
            throw new ArgumentException("公钥解码结果不能为空。", parameterName);
        }
        return decodedValue;
    }
}
