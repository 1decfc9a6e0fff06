/*
 * Converts LicenseEnvelope to and from UTF-8 JSON through private data-contract DTOs whose member
 * names are camelCase and all marked required. Both directions run ValidateRequired, so an
 * envelope with a null header, payload or signature is neither written nor returned. Parsing
 * failures from the JSON reader are reported as FormatException. Signature and field checks are
 * left to LicenseValidator.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace Evtebex.Licensing;

/// <summary>
/// Serializes signed license envelopes as UTF-8 JSON.
/// </summary>
public static class LicenseEnvelopeSerializer
{
    public static byte[] Serialize(LicenseEnvelope license)
    {
        if (license == null) {
            throw new ArgumentNullException(nameof(license));
        }

        // Runs before HeaderDto.From, which dereferences Header without a null check.
        ValidateRequired(license);

        var dto = new EnvelopeDto {
            Header = HeaderDto.From(license.Header),
            PayloadBase64 = license.PayloadBase64,
            SignatureBase64 = license.SignatureBase64
        };

        using var stream = new MemoryStream();
        // DataContractJsonSerializer writes UTF-8 JSON, so the returned bytes need no further
        // encoding.
        var serializer = new DataContractJsonSerializer(typeof(EnvelopeDto));
        serializer.WriteObject(stream, dto);

        return stream.ToArray();
    }

    public static LicenseEnvelope Deserialize(byte[] data)
    {
        if (data == null) {
            throw new ArgumentNullException(nameof(data));
        }

        if (data.Length == 0) {
            throw new FormatException("License JSON cannot be empty.");
        }

        try {
            using var stream = new MemoryStream(data, false);
            var serializer = new DataContractJsonSerializer(typeof(EnvelopeDto));
            // Missing required members throw SerializationException here. A string member present
            // as JSON null still passes and is caught by ValidateRequired below.
            var dto = (EnvelopeDto)serializer.ReadObject(stream);

            if (dto == null) {
                throw new FormatException("License JSON root cannot be null.");
            }

            // dto.Header is null when the JSON holds "header": null, hence the null-conditional
            // call.
            var envelope = new LicenseEnvelope {
                Header = dto.Header?.ToHeader(),
                PayloadBase64 = dto.PayloadBase64,
                SignatureBase64 = dto.SignatureBase64
            };

            // A FormatException thrown here is not caught below and propagates unchanged.
            ValidateRequired(envelope);

            return envelope;
        } catch (TargetInvocationException exception)
            when (exception.InnerException is XmlException or
                                              SerializationException or
                                              FormatException) {
            // Reader, serialization or format failures that arrive wrapped in
            // TargetInvocationException become FormatException; any other inner exception is not
            // caught here.
            throw new FormatException("Invalid License JSON.", exception);
        } catch (SerializationException exception) {
            throw new FormatException("Invalid License JSON structure.", exception);
        } catch (XmlException exception) {
            throw new FormatException("Invalid License JSON.", exception);
        }
    }

    /// <summary>
    /// Encodes the string as UTF-8 and reuses the byte overload, so an empty string ends in the
    /// same FormatException.
    /// </summary>
    public static LicenseEnvelope Deserialize(string json)
    {
        if (json == null) {
            throw new ArgumentNullException(nameof(json));
        }

        return Deserialize(Encoding.UTF8.GetBytes(json));
    }

    /// <summary>
    /// Checks only for null. Empty strings and a zero schema version pass here and are left to
    /// LicenseValidator.
    /// </summary>
    private static void ValidateRequired(LicenseEnvelope envelope)
    {
        if (envelope.Header == null ||
            envelope.PayloadBase64 == null ||
            envelope.SignatureBase64 == null) {
            throw new FormatException("Header, payloadBase64 and signatureBase64 are required.");
        }
    }

    /// <summary>
    /// Wire-format mirror of LicenseEnvelope; keeping it private lets the JSON names differ from
    /// the public property names.
    /// </summary>
    [DataContract]
    private sealed class EnvelopeDto
    {
        [DataMember(IsRequired = true, Name = "header")]
        public HeaderDto Header;

        [DataMember(IsRequired = true, Name = "payloadBase64")]
        public string PayloadBase64;

        [DataMember(IsRequired = true, Name = "signatureBase64")]
        public string SignatureBase64;
    }

    [DataContract]
    private sealed class HeaderDto
    {
        /// <summary>
        /// Every header member is required, so JSON missing any field, even validFromUtc when its
        /// value would be 0, fails to parse.
        /// </summary>
        [DataMember(IsRequired = true, Name = "schemaVersion")]
        public int SchemaVersion;

        [DataMember(IsRequired = true, Name = "licenseId")]
        public string LicenseId;

        [DataMember(IsRequired = true, Name = "productId")]
        public string ProductId;

        [DataMember(IsRequired = true, Name = "customerId")]
        public string CustomerId;

        [DataMember(IsRequired = true, Name = "issuedAtUtc")]
        public long IssuedAtUtc;

        [DataMember(IsRequired = true, Name = "validFromUtc")]
        public long ValidFromUtc;

        [DataMember(IsRequired = true, Name = "expireAtUtc")]
        public long ExpireAtUtc;

        [DataMember(IsRequired = true, Name = "maintenanceExpireAtUtc")]
        public long MaintenanceExpireAtUtc;

        /// <summary>
        /// Copies fields one to one; the timestamps are not range-checked here.
        /// </summary>
        internal LicenseHeader ToHeader()
        {
            return new LicenseHeader {
                SchemaVersion = SchemaVersion,
                LicenseId = LicenseId,
                ProductId = ProductId,
                CustomerId = CustomerId,
                IssuedAtUtc = IssuedAtUtc,
                ValidFromUtc = ValidFromUtc,
                ExpireAtUtc = ExpireAtUtc,
                MaintenanceExpireAtUtc = MaintenanceExpireAtUtc
            };
        }

        internal static HeaderDto From(LicenseHeader header)
        {
            return new HeaderDto {
                SchemaVersion = header.SchemaVersion,
                LicenseId = header.LicenseId,
                ProductId = header.ProductId,
                CustomerId = header.CustomerId,
                IssuedAtUtc = header.IssuedAtUtc,
                ValidFromUtc = header.ValidFromUtc,
                ExpireAtUtc = header.ExpireAtUtc,
                MaintenanceExpireAtUtc = header.MaintenanceExpireAtUtc
            };
        }
    }
}
