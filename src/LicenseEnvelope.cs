/*
 * Holds a signed license as a header, the payload as Base64 and the signature as Base64, and
 * prints a summary for diagnostics. Every property may be null here; LicenseEnvelopeSerializer and
 * LicenseValidator are where missing parts are rejected.
 */
using System.Globalization;
using System.Text;

namespace Evtebex.Licensing
{
    /// <summary>
    /// Signed License envelope.
    /// </summary>
    public sealed class LicenseEnvelope
    {
        public LicenseHeader Header { get; set; }

        public string PayloadBase64 { get; set; }

        public string SignatureBase64 { get; set; }

        /// <summary>
        /// Prints the header's own ToString but only the lengths of the payload and signature
        /// strings, never their content. Null members appear as &lt;null&gt;.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            _ = builder.AppendLine("========== LicenseEnvelope ==========");
            _ = builder.AppendLine();

            _ = builder.AppendLine("[Header]");
            _ = builder.AppendLine(
                Header == null
                    ? "<null>"
                    : Header.ToString());
            _ = builder.AppendLine();

            _ = builder.AppendLine("[Payload]");
            _ = builder.AppendLine(
                "PayloadBase64 Length   : " +
                (PayloadBase64 == null
                    ? "<null>"
                    : PayloadBase64.Length.ToString(
                        CultureInfo.InvariantCulture)));
            _ = builder.AppendLine();

            _ = builder.AppendLine("[Signature]");
            _ = builder.AppendLine(
                "SignatureBase64 Length : " +
                (SignatureBase64 == null
                    ? "<null>"
                    : SignatureBase64.Length.ToString(
                        CultureInfo.InvariantCulture)));
            _ = builder.Append("=====================================");

            return builder.ToString();
        }
    }
}
