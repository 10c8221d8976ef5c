// Stand-in for the cameras themselves: simulated cameras held in memory, keyed by address and
// port, that the camera API stand-in's clients work on. Tests and the example create them.
namespace Telvonex.Vapix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using Telvonex.Vapix.Users;

    /// <summary>
    ///     One simulated camera: its parameter tree and its users. Later clients keep their own
    ///     state (action rules, disks, recordings...) here too.
    /// </summary>
    public partial class SimulatedCamera
    {
        /// <summary>The factory administrator every camera has.</summary>
        public const string AdminUserName = "root";

        private readonly object syncRoot = new object();
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
        private readonly List<User> users = new List<User>();

        public SimulatedCamera(string address, int port, string serialNumber, string model, string adminPassword)
        {
            this.Address = address;
            this.Port = port;
            this.SerialNumber = serialNumber;
            this.Model = model;
            this.parameters[Parameters.Properties.System.SerialNumber] = serialNumber;
            this.parameters["Brand.ProdNbr"] = model;
            this.users.Add(new User(AdminUserName, UserGroup.Admin, true, adminPassword));
        }

        public string Address { get; private set; }

        public int Port { get; private set; }

        public string SerialNumber { get; private set; }

        public string Model { get; private set; }

        /// <summary>Gives a copy of the parameters whose name is one of the names or lies in one of the groups (names may hold "*").</summary>
        public IDictionary<string, string> GetParameters(IEnumerable<string> names)
        {
            lock (this.syncRoot)
            {
                var result = new Dictionary<string, string>();
                foreach (var name in names)
                {
                    var found = this.parameters.Where(p => p.Key == name || p.Key.StartsWith(name + ".", StringComparison.Ordinal) || MatchesWildcard(p.Key, name)).ToList();
                    found.ForEach(p => result[p.Key] = p.Value);
                }

                // As the camera's parameter list does, names it lacks are left out; only a request
                // of which none is known fails.
                if (!result.Any())
                {
                    throw new VapixProtocolException("Error getting parameter " + string.Join(",", names));
                }

                return result;
            }
        }

        /// <summary>Adds or changes parameters; the camera's tree is made with this.</summary>
        public void SetParameters(IDictionary<string, string> values)
        {
            lock (this.syncRoot)
            {
                foreach (var value in values)
                {
                    this.parameters[value.Key] = value.Value;
                }
            }
        }

        /// <summary>Changes existing parameters only, as the camera's parameter API does.</summary>
        public void UpdateParameters(IDictionary<string, string> values)
        {
            lock (this.syncRoot)
            {
                var unknown = values.Keys.FirstOrDefault(name => !this.parameters.ContainsKey(name));
                if (unknown != null)
                {
                    throw new VapixProtocolException("Error setting parameter " + unknown);
                }

                this.SetParameters(values);
            }
        }

        public IList<User> GetUsers()
        {
            lock (this.syncRoot)
            {
                return this.users.ToList();
            }
        }

        /// <summary>Adds the user, or replaces the user of the same name when <paramref name="replace" />.</summary>
        public void SetUser(User user, bool replace)
        {
            lock (this.syncRoot)
            {
                var index = this.users.FindIndex(u => u.Name == user.Name);
                if ((index >= 0) != replace)
                {
                    throw new VapixProtocolException((replace ? "No user " : "User exists: ") + user.Name);
                }

                if (replace)
                {
                    this.users[index] = user;
                }
                else
                {
                    this.users.Add(user);
                }
            }
        }

        public void RemoveUser(string name)
        {
            lock (this.syncRoot)
            {
                if (this.users.RemoveAll(u => u.Name == name) == 0)
                {
                    throw new VapixProtocolException("No user " + name);
                }
            }
        }

        /// <summary>Checks the credentials against the users and gives the user.</summary>
        public User Authenticate(NetworkCredential credentials)
        {
            lock (this.syncRoot)
            {
                var user = credentials == null ? null : this.users.FirstOrDefault(u => u.Name == credentials.UserName && u.Password == credentials.Password);
                if (user == null)
                {
                    throw new InvalidCredentialsException(this.SerialNumber, "Unauthorized");
                }

                return user;
            }
        }
    }

    /// <summary>
    ///     The simulated cameras, keyed by address and port.
    /// </summary>
    public static class SimulatedCameras
    {
        private static readonly Dictionary<string, SimulatedCamera> Cameras = new Dictionary<string, SimulatedCamera>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Creates a camera, replacing any camera at the same address and port.</summary>
        public static SimulatedCamera Add(string address, int port, string serialNumber, string model, string adminPassword)
        {
            var camera = new SimulatedCamera(address, port, serialNumber, model, adminPassword);
            lock (Cameras)
            {
                Cameras[Key(address, port)] = camera;
            }

            return camera;
        }

        public static void Remove(string address, int port)
        {
            lock (Cameras)
            {
                Cameras.Remove(Key(address, port));
            }
        }

        /// <summary>Gives the camera at the device's address and port, or throws the no-contact exception.</summary>
        public static SimulatedCamera Find(VapixDevice device)
        {
            lock (Cameras)
            {
                SimulatedCamera camera;
                if (!Cameras.TryGetValue(Key(device.Address, device.Port), out camera))
                {
                    throw new NoContactException(string.Format("No contact with {0}:{1}", device.Address, device.Port));
                }

                return camera;
            }
        }

        /// <summary>Gives the camera after checking the device's credentials.</summary>
        public static SimulatedCamera Connect(VapixDevice device)
        {
            var camera = Find(device);
            camera.Authenticate(device.Credentials);
            return camera;
        }

        private static string Key(string address, int port)
        {
            return address + ":" + port;
        }
    }
}
