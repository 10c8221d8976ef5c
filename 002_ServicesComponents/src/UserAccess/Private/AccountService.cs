/*
 * Reads and changes two fixed camera user accounts, the operator and the viewer, whose names come
 * from settings. GetAccountStatesAsync fetches the device's user list once and checks both names
 * against it. For each account that exists, it then checks whether the account still accepts the
 * default password. The add, update and remove calls each wrap user-client requests and log the
 * outcome. They turn a VapixException into a false or failure result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Users;
using Core.Components.Settings;
using Services.Components.Cameras;

namespace Services.Components.UserAccess.Private {
	internal class AccountService : IAccountService {
		private readonly IUsersClient usersClient;
		private readonly IOperatorUserNameSetting operatorUserName;
		private readonly IViewerUserNameSetting viewerUserName;
		private readonly IParamClient paramClient;

		public AccountService(IUsersClient usersClient, IOperatorUserNameSetting operatorUserName, IViewerUserNameSetting viewerUserName, IParamClient paramClient) {
			this.usersClient = usersClient;
			this.operatorUserName = operatorUserName;
			this.viewerUserName = viewerUserName;
			this.paramClient = paramClient;
		}

		public async Task<AccountStatesResult> GetAccountStatesAsync(VapixDevice device) {
			try {
				// One list call serves both lookups. If it throws VapixException, the whole result
				// is marked a failure. The password checks cannot reach this catch, since
				// HasPasswordAsync handles its own VapixException.
				var users = await this.usersClient.ListAllUsersAsync(device).ConfigureAwait(false);
				var operatorAccountInfo = await this.CreateAccountInfoAsync(device, this.operatorUserName.Value, users).ConfigureAwait(false);
				var viewerAccountInfo = await this.CreateAccountInfoAsync(device, this.viewerUserName.Value, users).ConfigureAwait(false);
				return new AccountStatesResult(operatorAccountInfo, viewerAccountInfo);
			}
			catch (VapixException e) {
				Log.Warn("Could not get user accounts for device: {0}:{1}, Error: {2}", device.Address, device.Port, e.Message);
				return new AccountStatesResult(isFailure: true);
			}
		}

		public Task<bool> AddOrUpdateOperatorAccountAsync(VapixDevice device, string newPassword, bool hasPtzAccess) {
			return this.SetUserAccountAsync(device, this.operatorUserName.Value, newPassword, hasPtzAccess, DefaultCredentials.OperatorUserComment);
		}

		public Task<bool> AddOrUpdateViewerAccountAsync(VapixDevice device, string newPassword, bool hasPtzAccess) {
			return this.SetUserAccountAsync(device, this.viewerUserName.Value, newPassword, hasPtzAccess, DefaultCredentials.ViewerUserComment);
		}

		public Task<bool> RemoveOperatorAccountAsync(VapixDevice device) {
			return this.RemoveUserAccountAsync(device, this.operatorUserName.Value);
		}

		public Task<bool> RemoveViewerAccountAsync(VapixDevice device) {
			return this.RemoveUserAccountAsync(device, this.viewerUserName.Value);
		}

		private async Task<bool> SetUserAccountAsync(VapixDevice device, string userName, string newPassword, bool hasPtzAccess, string userComment) {
			try {
				var users = await this.usersClient.ListAllUsersAsync(device).ConfigureAwait(false);
				// Names are compared with ordinal, case-sensitive string equality, so a user whose
				// name differs only by case counts as absent.
				var existingUser = users.FirstOrDefault(u => u.Name == userName);
				// The operator and viewer accounts are both built in the Viewer group. Only the
				// PTZ flag, password and comment differ between them.
				var user = new User(userName, UserGroup.Viewer, hasPtzAccess, newPassword, userComment);

				if (existingUser == null) {
					await this.usersClient.AddUserAsync(device, user).ConfigureAwait(false);
					Log.Info("Added user '{0}'", userName);
				}
				else {
					await this.usersClient.UpdateUserAsync(device, user).ConfigureAwait(false);
					Log.Info("Updated user '{0}'", userName);
				}

				return true;
			}
			catch (VapixException e) {
				Log.Warn("Could not set user account '{0}' for device: {1}:{2}, Error: {3}", userName, device.Address, device.Port, e.Message);
				return false;
			}
		}

		/// <summary>
		/// Unlike SetUserAccountAsync, no user list is fetched first; the name goes straight to the
		/// remove request.
		/// </summary>
		private async Task<bool> RemoveUserAccountAsync(VapixDevice device, string userName) {
			try {
				await this.usersClient.RemoveUserAsync(device, userName).ConfigureAwait(false);
				Log.Info("Removed user '{0}'", userName);
				return true;
			}
			catch (VapixException e) {
				Log.Warn("Could not remove user account '{0}' for device: {1}:{2}, Error: {3}", userName, device.Address, device.Port, e.Message);
				return false;
			}
		}

		private async Task<AccountInfo> CreateAccountInfoAsync(VapixDevice device, string userName, IEnumerable<User> users) {
			var existingUser = users.FirstOrDefault(u => u.Name == userName);

			// A missing user yields an AccountInfo built only from userExists false, and no
			// password check is made.
			if (existingUser == null) {
				return new AccountInfo(userExists: false);
			}

			var hasPassword = await this.HasPasswordAsync(device, userName).ConfigureAwait(false);
			return new AccountInfo(hasPassword, existingUser.HasPtzPrivileges);
		}

		/// <summary>
		/// Returns false when the account still uses the default password. It tries to read the
		/// serial number parameter as that user with the default password over Digest
		/// authentication, and a successful read means the default was accepted. Any VapixException
		/// from the read is taken as the default being refused, so the account is reported as
		/// having its own password.
		/// </summary>
		private async Task<bool> HasPasswordAsync(VapixDevice device, string userName) {
			var credentials = new System.Net.NetworkCredential(userName, DefaultCredentials.DefaultTelvonexPassword);
			var secDevice = new VapixDevice(device.Address, device.Port, credentials, VapixSecurityMode.Digest, null);
			var paramNames = new List<string> { Telvonex.Vapix.Parameters.Properties.System.SerialNumber };

			try {
				await this.paramClient.GetParametersAsync(secDevice, paramNames).ConfigureAwait(false);
				return false;
			}
			catch (VapixException) {
				return true;
			}
		}
	}
}
