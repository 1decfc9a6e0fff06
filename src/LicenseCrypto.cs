/*
 * Signs and verifies byte arrays with RSA using SHA-256 and PKCS#1 v1.5 padding. Sign needs a full
 * private key with CRT parameters, while Verify needs only the modulus and exponent. Both run
 * ValidateRsaParameters before creating a short-lived RSA instance. The validator signs nothing
 * itself: it passes the canonical bytes from LicenseCanonicalSerializer to Verify, so the signer
 * must sign those same bytes.
 */
using System;
using System.Security.Cryptography;

namespace Evtebex.Licensing
{
    /// <summary>
    /// 提供 License 数据的 RSA-SHA256 签名与验签。
    /// </summary>
    public static class LicenseCrypto
    {
        public static byte[] Sign(
            byte[] data,
            RSAParameters privateKey)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Throws ArgumentException before any key import when the modulus, the exponent or any
            // of D, P, Q, DP, DQ or InverseQ is null or empty.
            ValidateRsaParameters(privateKey, isPrivate: true, nameof(privateKey));

            using (RSA rsa = RSA.Create())
            {
                rsa.ImportParameters(privateKey);

                return rsa.SignData(
                    data,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1);
            }
        }

        public static bool Verify(
            byte[] data,
            byte[] signature,
            RSAParameters publicKey)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (signature == null)
                throw new ArgumentNullException(nameof(signature));

            ValidateRsaParameters(publicKey, isPrivate: false, nameof(publicKey));

            using (RSA rsa = RSA.Create())
            {
                // Only the modulus and exponent are imported, so private fields that happen to be
                // set on the passed parameters play no part in verification.
                var publicKeyOnly = new RSAParameters
                {
                    Modulus = publicKey.Modulus,
                    Exponent = publicKey.Exponent
                };

                rsa.ImportParameters(publicKeyOnly);

                // Rounds the key size up to whole bytes. A 2048-bit key expects exactly 256 bytes,
                // so a 255- or 257-byte signature returns false without calling VerifyData.
                int expectedSignatureLength = (rsa.KeySize + 7) / 8;
                if (signature.Length != expectedSignatureLength)
                    return false;

                return rsa.VerifyData(
                    data,
                    signature,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1);
            }
        }

        private static void ValidateRsaParameters(
            RSAParameters parameters,
            bool isPrivate,
            string parameterName)
        {
            if (IsNullOrEmpty(parameters.Modulus) ||
                IsNullOrEmpty(parameters.Exponent))
            {
                throw new ArgumentException(
                    "RSA 公钥必须包含非空 Modulus 和 Exponent。",
                    parameterName);
            }

            if (isPrivate)
            {
                // All six private and CRT fields are required, so a key with only D set is
                // rejected here rather than left to ImportParameters.
                bool hasCompletePrivateKey =
                    !IsNullOrEmpty(parameters.D) &&
                    !IsNullOrEmpty(parameters.P) &&
                    !IsNullOrEmpty(parameters.Q) &&
                    !IsNullOrEmpty(parameters.DP) &&
                    !IsNullOrEmpty(parameters.DQ) &&
                    !IsNullOrEmpty(parameters.InverseQ);

                if (!hasCompletePrivateKey)
                {
                    throw new ArgumentException(
                        "RSA 私钥必须包含完整且非空的私钥及 CRT 参数。",
                        parameterName);
                }
            }
        }

        private static bool IsNullOrEmpty(byte[] value)
        {
            return value == null || value.Length == 0;
        }
    }
}
