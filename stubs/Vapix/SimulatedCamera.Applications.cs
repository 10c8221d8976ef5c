// Stand-in state of a simulated camera (see SimulatedCameras.cs): its installed applications, each
// running or not, with its configuration (whose root's Version attribute is the application's
// version); an application's own behaviour on the camera hooks in through the partial methods.
namespace Telvonex.Vapix
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Telvonex.Vapix.Applications;

    public partial class SimulatedCamera
    {
        private readonly Dictionary<string, XDocument> applicationConfigurations = new Dictionary<string, XDocument>();
        private readonly HashSet<string> runningApplications = new HashSet<string>();

        public IEnumerable<CameraApplication> GetApplications()
        {
            lock (this.syncRoot)
            {
                return this.applicationConfigurations.Keys.Select(name => new CameraApplication(name, this.runningApplications.Contains(name))).ToList();
            }
        }

        /// <summary>Installs the named application, stopped, with an empty configuration.</summary>
        public void InstallApplication(string name)
        {
            this.InstallApplication(name, new XDocument(new XElement("Configuration")));
        }

        public IList<string> GetApplicationNames()
        {
            lock (this.syncRoot)
            {
                return this.applicationConfigurations.Keys.ToList();
            }
        }

        public void InstallApplication(string name, XDocument configuration)
        {
            lock (this.syncRoot)
            {
                this.applicationConfigurations[name] = configuration;
                this.ApplicationInstalled(name);
            }
        }

        public ApplicationControlResult RunApplication(string name, bool run)
        {
            lock (this.syncRoot)
            {
                if (!this.applicationConfigurations.ContainsKey(name))
                {
                    return ApplicationControlResult.NotFound;
                }

                if (run)
                {
                    if (!this.runningApplications.Add(name))
                    {
                        return ApplicationControlResult.AlreadyRunning;
                    }

                    this.ApplicationStarted(name);
                    return ApplicationControlResult.Success;
                }

                return this.runningApplications.Remove(name) ? ApplicationControlResult.Success : ApplicationControlResult.NotRunning;
            }
        }

        public XDocument GetApplicationConfiguration(string name)
        {
            lock (this.syncRoot)
            {
                XDocument configuration;
                if (!this.applicationConfigurations.TryGetValue(name, out configuration))
                {
                    throw new VapixProtocolException("No application " + name);
                }

                return new XDocument(configuration);
            }
        }

        public bool SetApplicationConfiguration(string name, XDocument configuration)
        {
            lock (this.syncRoot)
            {
                if (!this.applicationConfigurations.ContainsKey(name))
                {
                    return false;
                }

                this.applicationConfigurations[name] = new XDocument(configuration);
                return true;
            }
        }

        /// <summary>Installs the named application at the version, with an empty configuration.</summary>
        public void InstallApplication(string name, string version)
        {
            this.InstallApplication(name, new XDocument(new XElement("Configuration", new XAttribute("Version", version))));
        }

        public string GetApplicationVersion(string name)
        {
            lock (this.syncRoot)
            {
                XDocument configuration;
                return this.applicationConfigurations.TryGetValue(name, out configuration) ? (string)configuration.Root.Attribute("Version") : null;
            }
        }

        public bool IsApplicationRunning(string name)
        {
            lock (this.syncRoot)
            {
                return this.runningApplications.Contains(name);
            }
        }

        public ApplicationControlResult RemoveApplication(string name)
        {
            lock (this.syncRoot)
            {
                if (!this.applicationConfigurations.Remove(name))
                {
                    return ApplicationControlResult.NotFound;
                }

                this.runningApplications.Remove(name);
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
