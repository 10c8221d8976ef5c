// Stand-in for the camera's installed applications (add-ons): their names, kept on the simulated camera.
namespace Telvonex.Vapix
{
    using System.Collections.Generic;
    using System.Linq;

    public partial class SimulatedCamera
    {
        private readonly List<string> applications = new List<string>();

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
    }
}
