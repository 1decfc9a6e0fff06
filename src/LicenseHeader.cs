/*
 * Carries the signed plain-text fields of a license: a schema version, three identifiers and four
 * Unix-second timestamps, plus DateTimeOffset views and a text dump. The Unix-second fields are
 * what gets signed and serialized. The DateTimeOffset properties are computed on every read and
 * store nothing.
 */
using System;
using System.Globalization;
using System.Text;

namespace Evtebex.Licensing
{
    /// <summary>
    /// 已签名的明文 License 头。
    /// </summary>
    public sealed class LicenseHeader
    {
        /// <summary>
        /// License 协议版本。
        /// </summary>
        public int SchemaVersion { get; set; } = LicenseSchema.CurrentVersion;

        /// <summary>
        /// License 唯一标识。
        /// </summary>
        public string LicenseId { get; set; }

        /// <summary>
        /// 授权的软件产品标识。
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// 授权客户标识。
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// License 签发时间，Unix 秒。
        /// </summary>
        public long IssuedAtUtc { get; set; }

        /// <summary>
        /// License 生效时间，Unix 秒。0 表示不限制生效时间。
        /// </summary>
        public long ValidFromUtc { get; set; }

        /// <summary>
        /// License 到期时间，Unix 秒。
        /// </summary>
        public long ExpireAtUtc { get; set; }

        /// <summary>
        /// 维护到期时间，Unix 秒。
        /// </summary>
        public long MaintenanceExpireAtUtc { get; set; }

        /// <summary>
        /// FromUnixTimeSeconds throws ArgumentOutOfRangeException for values outside the
        /// DateTimeOffset range, so these getters can throw on extreme timestamps.
        /// </summary>
        public DateTimeOffset IssuedAt
            => DateTimeOffset.FromUnixTimeSeconds(IssuedAtUtc);

        /// <summary>
        /// Zero means no start time and yields null; any other value, including a negative one, is
        /// converted.
        /// </summary>
        public DateTimeOffset? ValidFrom
            => ValidFromUtc == 0
                ? null
                : DateTimeOffset.FromUnixTimeSeconds(ValidFromUtc);

        /// <summary>
        /// Unlike ValidFrom, ExpireAt and MaintenanceExpireAt have no zero case, and 0 converts to
        /// the Unix epoch.
        /// </summary>
        public DateTimeOffset ExpireAt
            => DateTimeOffset.FromUnixTimeSeconds(ExpireAtUtc);

        public DateTimeOffset MaintenanceExpireAt
            => DateTimeOffset.FromUnixTimeSeconds(MaintenanceExpireAtUtc);

        /// <summary>
        /// Writes each field on its own line using the invariant culture, with raw Unix seconds
        /// rather than dates; null strings appear as &lt;null&gt;.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            _ = builder.AppendLine("========== LicenseHeader ==========");
            _ = builder.AppendLine();

            _ = builder.AppendFormat(CultureInfo.InvariantCulture,
                "SchemaVersion          : {0}\n",
                SchemaVersion);

            _ = builder.AppendLine("LicenseId              : " +
                (LicenseId ?? "<null>"));

            _ = builder.AppendLine("ProductId              : " +
                (ProductId ?? "<null>"));

            _ = builder.AppendLine("CustomerId             : " +
                (CustomerId ?? "<null>"));

            _ = builder.AppendFormat(CultureInfo.InvariantCulture,
                "IssuedAtUtc            : {0}\n",
                IssuedAtUtc);

            _ = builder.AppendFormat(CultureInfo.InvariantCulture,
                "ValidFromUtc           : {0}\n",
                ValidFromUtc);

            _ = builder.AppendFormat(CultureInfo.InvariantCulture,
                "ExpireAtUtc            : {0}\n",
                ExpireAtUtc);

            _ = builder.AppendFormat(CultureInfo.InvariantCulture,
                "MaintenanceExpireAtUtc : {0}\n",
                MaintenanceExpireAtUtc);

            _ = builder.Append("===================================");

            return builder.ToString();
        }
    }
}
