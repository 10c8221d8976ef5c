/*
 * Creates or updates a configured admin account on a camera and, where the root account can be
 * reached, gives root the same password. InstallAdminAsync lists the device's users and branches
 * on whether the admin name is present. If it is absent, it adds the admin account and updates
 * root only when the device was reached with the default root password. If it is present, it asks
 * the credentials verifier whether root or the other account accepts a candidate password, then
 * updates both accounts in an order set by the connecting account. A VapixException raised in this
 * flow surfaces as a CameraInstallException.
 */
namespace Services.Components.InstallCameras {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Users;
    using Services.Components.Cameras;
    using Services.Components.Credentials;

    public class UserInstallation : IUserInstallation {
        private readonly IUsersClient usersClient;

        private readonly ICredentialsVerifier credentialsVerifier;

        /// <summary>
        /// Supplies the admin account name that is searched for, added and updated; it is read on
        /// each use, not cached.
        /// </summary>
        private readonly IAdminUserNameSetting adminUserNameSetting;

        public UserInstallation(IUsersClient usersClient, ICredentialsVerifier credentialsVerifier, IAdminUserNameSetting adminUserNameSetting) {
            this.usersClient = usersClient;
            this.credentialsVerifier = credentialsVerifier;
            this.adminUserNameSetting = adminUserNameSetting;
        }

        public async Task InstallAdminAsync(InstallCamera camera, string password) {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNullOrWhiteSpace(password, "password");

            Log.Info("Installing admin user on camera: {0}", camera);

            try {
                // The camera's current credentials are used for every call below and decide which
                // branch and update order apply.
                var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

                var result = await usersClient.ListAllUsersAsync(device);
                if (AccAdminUserExist(result)) {
                    Log.Info("Admin user exist");
                    await UpdateAccAdminAndRootAsync(device, password);
                } else {
                    Log.Info("Using root, add acc admin first");
                    await AddAdminUserAsync(device, password);
                    // Passing false turns this into a plain comparison of the connecting password
                    // with the default root password, with no call to the device.
                    var update = await ShouldUpdateRootPasswordAsync(device, false);
                    if (update) {
                        Log.Info("Update also root user");
                        await UpdateRootUserAsync(device, password);
                    }
                }
                Log.Info("Admin user installed on camera {0}", camera);
            } catch (VapixException e) {
                Log.Warn("Failed to list all users on the camera, error: {0}", e);
                throw new CameraInstallException("Failed to add user", e);
            }
        }

        private Task UpdateAccAdminAsync(VapixDevice device, string password) {
            return usersClient.UpdateUserAsync(
                device,
                new User(adminUserNameSetting.Value, UserGroup.Admin, password: password));
        }

        private async Task UpdateAccAdminAndRootAsync(VapixDevice device, string password) {
            Log.Info("ACC admin user exist");
            var shouldUpdateRootUser = await ShouldUpdateRootPasswordAsync(device, true);
            // When the device connects as root, the admin account is updated before root;
            // otherwise root is updated first. Either way, the account the device authenticates as
            // is changed last.
            if (shouldUpdateRootUser) {
                if (IsUsingRootUser(device)) {
                    await UpdateAccAdminAsync(device, password);
                    await UpdateRootUserAsync(device, password);
                } else {
                    await UpdateRootUserAsync(device, password);
                    await UpdateAccAdminAsync(device, password);
                }
            } else {
                // Root could not be verified, so only the admin account's password is changed.
                await UpdateUserAsync(device, adminUserNameSetting.Value, password);
            }
        }

        private static bool IsUsingRootUser(VapixDevice device) {
            return device.Credentials.UserName == DefaultCredentials.TelvonexUserName;
        }

        private bool IsUsingAccAdmin(VapixDevice device) {
            return device.Credentials.UserName == adminUserNameSetting.Value;
        }

        /// <summary>
        /// For an existing admin, two candidates are tried: root with the default password, and the
        /// account the device is not using with the connecting password. For example, connected as
        /// admin with password P, the candidates are root/default and root/P; connected as root,
        /// they are root/default and admin/P.
        /// </summary>
        private async Task<bool> ShouldUpdateRootPasswordAsync(VapixDevice device, bool accAdminExist) {
            if (!accAdminExist) {
                return (device.Credentials.Password == DefaultCredentials.DefaultTelvonexPassword);
            } 
            var userName = IsUsingAccAdmin(device) ? DefaultCredentials.TelvonexUserName : adminUserNameSetting.Value;

            var credentials = new List<NetworkCredential> {
                CreateDefaultRootCredentials(),
                new NetworkCredential(userName, device.Credentials.Password)
            };
            try {
                await credentialsVerifier.GetCorrectCredentialsAsync(device.Address, device.Port, credentials);
                return true;
            } catch (VapixException) {
                Log.Info("No valid password for root user");
            }
            return false;
        }

        private static NetworkCredential CreateDefaultRootCredentials() {
            return new NetworkCredential(DefaultCredentials.TelvonexUserName, DefaultCredentials.DefaultTelvonexPassword);
        }

        private async Task AddAdminUserAsync(VapixDevice device, string password) {
            Log.Info("Creating admin user");
            // Only a newly added admin gets the description; updates send just name, group and
            // password.
            var user = new User(adminUserNameSetting.Value, UserGroup.Admin, password: password, description: DefaultCredentials.AdminUserComment);
            await usersClient.AddUserAsync(device, user);
        }

        private async Task UpdateRootUserAsync(VapixDevice device, string password) {
            await UpdateUserAsync(device, DefaultCredentials.TelvonexUserName, password);
        }

        private async Task UpdateUserAsync(VapixDevice device, string username, string password) {
            var user = new User(username, UserGroup.Admin, password: password);
            await usersClient.UpdateUserAsync(device, user);
        }

        private bool AccAdminUserExist(IEnumerable<User> result) {
            // The match is an exact string comparison of the configured name against each listed
            // user name.
            return result.Any(user => adminUserNameSetting.Value.Equals(user.Name));
        }
    }
}
