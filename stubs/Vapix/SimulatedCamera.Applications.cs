// Stand-in for the camera's installed applications (add-ons): their names, versions and whether they
// run, kept on the simulated camera.
namespace Telvonex.Vapix
{
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Vapix.Applications;

    public partial class SimulatedCamera
    {
        private readonly List<string> applications = new List<string>();
        private readonly Dictionary<string, string> applicationVersions = new Dictionary<string, string>();
        private readonly HashSet<string> runningApplications = new HashSet<string>();

        /// <summary>Installs the named application, once.</summary>
        public void InstallApplication(string name)
        {
            lock (this.syncRoot)
            {
                if (!this.applications.Contains(name))
                {
                    this.applications.Add(name);
                }
            }
        }

        public IList<string> GetApplicationNames()
        {
            lock (this.syncRoot)
            {
                return this.applications.ToList();
            }
        }
    
        /// <summary>Installs the named application at the version, replacing an installed one.</summary>
        public void InstallApplication(string name, string version)
        {
            lock (this.syncRoot)
            {
                this.InstallApplication(name);
                this.applicationVersions[name] = version;
                this.ApplicationInstalled(name);
            }
        }

        public string GetApplicationVersion(string name)
        {
            lock (this.syncRoot)
            {
                string version;
                return this.applicationVersions.TryGetValue(name, out version) ? version : null;
            }
        }

        public bool IsApplicationRunning(string name)
        {
            lock (this.syncRoot)
            {
                return this.runningApplications.Contains(name);
            }
        }

        /// <summary>Starts or stops an installed application.</summary>
        public ApplicationControlResult RunApplication(string name, bool run)
        {
            lock (this.syncRoot)
            {
                if (!this.applications.Contains(name))
                {
                    return ApplicationControlResult.NotFound;
                }

                if (!run)
                {
                    return this.runningApplications.Remove(name) ? ApplicationControlResult.Success : ApplicationControlResult.NotRunning;
                }

                if (!this.runningApplications.Add(name))
                {
                    return ApplicationControlResult.AlreadyRunning;
                }

                this.ApplicationStarted(name);
                return ApplicationControlResult.Success;
            }
        }

        public ApplicationControlResult RemoveApplication(string name)
        {
            lock (this.syncRoot)
            {
                if (!this.applications.Remove(name))
                {
                    return ApplicationControlResult.NotFound;
                }

                this.runningApplications.Remove(name);
                this.applicationVersions.Remove(name);
                this.ApplicationRemoved(name);
                return ApplicationControlResult.Success;
            }
        }

        /// <summary>What an application does on the camera when installed, started and removed (see the SimulatedCamera partial of the application).</summary>
        partial void ApplicationInstalled(string name);

        partial void ApplicationStarted(string name);

        partial void ApplicationRemoved(string name);
    }
}
