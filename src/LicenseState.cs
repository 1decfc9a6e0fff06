namespace Evtebex.Licensing
{
    /// <summary>
    /// 授权验证结果状态。
    /// </summary>
    public enum LicenseState
    {
        /// <summary>
        /// 验证成功。
        /// </summary>
        Valid,

        /// <summary>
        /// 授权包格式错误或签名无效。
        /// </summary>
        Invalid,

        /// <summary>
        /// 不支持该授权包 Schema 版本。
        /// </summary>
        UnsupportedSchema,

        /// <summary>
        /// 授权包不匹配其他软件。
        /// </summary>
        ProductMismatch,

        /// <summary>
        /// 授权尚未到达生效时间。
        /// </summary>
        NotYetValid,

        /// <summary>
        /// 授权已经到期。
        /// </summary>
        Expired
    }
}
