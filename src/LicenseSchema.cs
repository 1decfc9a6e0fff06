/*
 * Defines the only accepted schema version, 1. IsSupported matches it exactly, so any other number
 * is unsupported.
 */
namespace Evtebex.Licensing
{
    /// <summary>
    /// 管理公共 License 信封的 Schema 版本。
    /// </summary>
    public static class LicenseSchema
    {
        /// <summary>
        /// 当前公共 License 信封 Schema 版本。
        /// </summary>
        public const int CurrentVersion = 1;

        public static bool IsSupported(int version)
            => version == CurrentVersion;
    }
}
