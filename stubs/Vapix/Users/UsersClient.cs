// Stand-in for the camera API's user accounts client (Telvonex.Vapix.Users), over the simulated cameras.
namespace Telvonex.Vapix.Users
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     The group that gives a user its rights.
    /// </summary>
    public enum UserGroup
    {
        Admin,
        Viewer
    }

    /// <summary>
    ///     A user account on a camera.
    /// </summary>
    public class User
    {
        public User(string name, UserGroup group, bool hasPtzPrivileges = false, string password = null, string description = null)
        {
            this.Name = name;
            this.Group = group;
            this.HasPtzPrivileges = hasPtzPrivileges;
            this.Password = password;
            this.Description = description;
        }

        public string Name { get; private set; }

        public UserGroup Group { get; private set; }

        public bool HasPtzPrivileges { get; private set; }

        public string Password { get; private set; }

        public string Description { get; private set; }
    }

    /// <summary>
    ///     Lists, adds, updates and removes a camera's users.
    /// </summary>
    public interface IUsersClient
    {
        /// <summary>Lists the users, without their passwords.</summary>
        Task<IEnumerable<User>> ListAllUsersAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Adds a user that does not exist yet.</summary>
        Task AddUserAsync(VapixDevice device, User user, CancellationToken ct = default(CancellationToken));

        /// <summary>Replaces an existing user.</summary>
        Task UpdateUserAsync(VapixDevice device, User user, CancellationToken ct = default(CancellationToken));

        /// <summary>Removes an existing user.</summary>
        Task RemoveUserAsync(VapixDevice device, string userName, CancellationToken ct = default(CancellationToken));
    }

    /// <summary>
    ///     The users client over the simulated cameras.
    /// </summary>
    public class UsersClient : IUsersClient
    {
        public Task<IEnumerable<User>> ListAllUsersAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(
                () => SimulatedCameras.Connect(device).GetUsers()
                    .Select(u => new User(u.Name, u.Group, u.HasPtzPrivileges, description: u.Description)).ToList().AsEnumerable(),
                ct);
        }

        public Task AddUserAsync(VapixDevice device, User user, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).SetUser(user, false), ct);
        }

        public Task UpdateUserAsync(VapixDevice device, User user, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).SetUser(user, true), ct);
        }

        public Task RemoveUserAsync(VapixDevice device, string userName, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RemoveUser(userName), ct);
        }
    }
}
