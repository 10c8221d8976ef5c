namespace Services.Components.UserAccess
{
    using System.Threading.Tasks;

    using Telvonex.Vapix;

    /// <summary>
    ///     Reads and sets the operator and viewer accounts on a camera.
    /// </summary>
    public interface IAccountService
    {
        /// <summary>Reads both accounts; a camera error gives a failed result.</summary>
        Task<AccountStatesResult> GetAccountStatesAsync(VapixDevice device);

        /// <summary>Adds or updates the operator account; false when the camera refuses.</summary>
        Task<bool> AddOrUpdateOperatorAccountAsync(VapixDevice device, string newPassword, bool hasPtzAccess);

        /// <summary>Adds or updates the viewer account; false when the camera refuses.</summary>
        Task<bool> AddOrUpdateViewerAccountAsync(VapixDevice device, string newPassword, bool hasPtzAccess);

        /// <summary>Removes the operator account; false when the camera refuses.</summary>
        Task<bool> RemoveOperatorAccountAsync(VapixDevice device);

        /// <summary>Removes the viewer account; false when the camera refuses.</summary>
        Task<bool> RemoveViewerAccountAsync(VapixDevice device);
    }
}
