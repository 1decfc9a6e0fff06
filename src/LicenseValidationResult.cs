/*
 * Reports a license state plus whether maintenance still covers the checked time, with the
 * maintenance flag forced to false for any state other than Valid.
 */
namespace Evtebex.Licensing
{
    /// <summary>
    /// Result of validating a signed license.
    /// </summary>
    public sealed class LicenseValidationResult
    {
        public LicenseState State { get; }

        public bool IsValid
            => State == LicenseState.Valid;

        public bool IsMaintenanceValid { get; }

        internal LicenseValidationResult(LicenseState state, bool isMaintenanceValid = false)
        {
            State = state;
            // For example, Expired with true passed in still yields false.
            IsMaintenanceValid = state == LicenseState.Valid & isMaintenanceValid;
        }
    }
}
